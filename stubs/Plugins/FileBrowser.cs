// Stand-in for the SFB (Standalone File Browser) asset: the file dialogs answer at once with the path the host queued.
using System;
using System.Collections.Generic;
using System.IO;

namespace SFB
{
    public static class FileBrowser
    {
        private static readonly Queue<string> answers = new Queue<string>();

        // The answer for the next dialog; null means the user cancels it.
        public static void QueueAnswer(string path)
        {
            lock (answers) answers.Enqueue(path);
        }

        public static void OpenFilePanel(string title, string directory, string[] extensions, object options, Action<bool, string> onDone)
        {
            Answer(title, NextAnswer(), onDone);
        }

        public static void SaveFilePanel(string title, string label, string directory, string defaultName, string[] extensions, object options, Action<bool, string> onDone)
        {
            string path = NextAnswer();
            if (path != null && extensions != null && extensions.Length > 0 && !HasExtension(path, extensions))
                path += "." + extensions[0];
            Answer(title, path, onDone);
        }

        private static string NextAnswer()
        {
            lock (answers) return answers.Count > 0 ? answers.Dequeue() : null;
        }

        private static bool HasExtension(string path, string[] extensions)
        {
            string ext = Path.GetExtension(path).TrimStart('.');
            return Array.Exists(extensions, e => string.Equals(e.TrimStart('.'), ext, StringComparison.OrdinalIgnoreCase));
        }

        private static void Answer(string title, string path, Action<bool, string> onDone)
        {
            Console.WriteLine("[FileBrowser] " + title + ": " + (path ?? "cancel"));
            onDone?.Invoke(path == null, path);
        }
    }
}
