// Test harness: a fresh editor built by the Player's own scene code and driven by the Player's input script.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public sealed class Harness : IDisposable
{
    public readonly string DataDir = Path.Combine(Path.GetTempPath(), "telnotix-test-" + Guid.NewGuid().ToString("N"));
    public readonly StringWriter Output = new StringWriter();
    public readonly bool ReachedEditor;
    readonly InputScript input;
    readonly string oldDir = Environment.CurrentDirectory;

    // scene 0 runs the start-up server check first; server null = an address where nothing listens
    public Harness(int scene = 1, string server = null)
    {
        Scenes.Setup(DataDir, server ?? "http://127.0.0.1:9/", false);
        Environment.CurrentDirectory = DataDir;
        EngineLoop.LogSink = Output.WriteLine;
        input = new InputScript(Output);
        EngineLoop.LoadSceneNow(scene);
        ReachedEditor = Scenes.RunUntil(1) && Creator.Instance != null;
    }

    public Creator Creator => Creator.Instance;

    // false when some line was bad
    public bool Run(params string[] lines)
    {
        bool ok = true;
        foreach (string line in lines)
            ok &= input.Execute(line);
        return ok;
    }

    public List<string> Dump() => InputScript.DumpLines();

    public void Dispose()
    {
        EngineLoop.Quit();
        EngineLoop.LogSink = null;
        EngineLoop.Reset();
        Environment.CurrentDirectory = oldDir;
        try { Directory.Delete(DataDir, true); } catch (IOException) { }
    }
}
