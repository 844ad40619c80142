// Test harness: a fresh editor built by the Player's own scene code and driven by the Player's input script.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

public sealed class Harness : IDisposable
{
    public readonly string DataDir = Path.Combine(Path.GetTempPath(), "telnotix-test-" + Guid.NewGuid().ToString("N"));
    public readonly StringWriter Output = new StringWriter();
    public readonly bool ReachedEditor;
    readonly InputScript input;
    readonly string oldDir = Environment.CurrentDirectory;

    // scene 0 runs the start-up server check first; server null = an address where nothing listens;
    // the time source is the server unless given
    public Harness(int scene = 1, string server = null, string timeSource = null)
    {
        Start(server, timeSource);
        Environment.CurrentDirectory = DataDir;
        EngineLoop.LogSink = Output.WriteLine;
        input = new InputScript(Output);
        EngineLoop.LoadSceneNow(scene);
        ReachedEditor = Scenes.RunUntil(1) && Creator.Instance != null;
    }

    // a new start of the program: its statics as a new process has them (their initialisers
    // are constants or `new T()`, so the first values, or fresh objects of their type, stand again)
    static List<(FieldInfo field, object value)> initial;
    void Start(string server, string timeSource = null)
    {
        if (initial == null)
        {
            initial = new List<(FieldInfo, object)>();
            foreach (var asm in new[] { typeof(Creator).Assembly, typeof(SFB.FileBrowser).Assembly })
                foreach (var t in asm.GetTypes())
                {
                    if (t.ContainsGenericParameters) continue;
                    System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                    foreach (var f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsLiteral && !f.IsInitOnly) initial.Add((f, f.GetValue(null)));
                }
        }
        foreach (var (f, v) in initial)
            f.SetValue(null, v == null || v is string || v.GetType().IsValueType ? v : Activator.CreateInstance(v.GetType()));
        Scenes.Setup(DataDir, server ?? "http://127.0.0.1:9/", false, timeSource: timeSource);
    }

    // the next start on the same data folder
    public bool Restart()
    {
        EngineLoop.Quit();
        Start(null);
        EngineLoop.LoadSceneNow(1);
        return Scenes.RunUntil(1);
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
