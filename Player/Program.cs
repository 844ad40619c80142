// The start: plays the host's part that Unity plays (builds the scenes, feeds the input lines, runs the frames, quits).
using System;
using System.IO;
using System.Text;
using UnityEngine;

public static class Program
{
    /// <summary>
    /// Printed for -h or --help, and after any argument error.
    /// </summary>
    const string Usage = "usage: Player [--server URL] [--time-source URL] [--render-node] [--data DIR] [--start-scene 0|1] [--screen WxH] [SCRIPT|-]\n"
        + "  --server  server address (else env TELNOTIX_SERVER, else http://127.0.0.1:8080/)\n"
        + "  --time-source  time source address (else env TELNOTIX_TIME_SOURCE, else the server address)\n"
        + "  --data    the folder that plays the Unity project folder (default ./TelnoTixData)\n"
        + "  SCRIPT    input lines (default or '-': stdin)";

    public static int Main(string[] args)
    {
        // The environment variables are read first so that --server and --time-source can override
        // them. Either may stay null when neither source sets it.
        string server = Environment.GetEnvironmentVariable("TELNOTIX_SERVER"), data = "TelnoTixData", script = null;
        string timeSource = Environment.GetEnvironmentVariable("TELNOTIX_TIME_SOURCE");
        bool renderNode = false;
        int scene = 0, width = 1920, height = 1080;
        try
        {
            for (int i = 0; i < args.Length; i++)
            {
                // The local function captures i and moves it past the value it consumes, so the
                // loop's own i++ lands on the next option. An option at the end with no value
                // throws ArgumentException.
                string Next() => i + 1 < args.Length ? args[++i] : throw new ArgumentException("missing value after " + args[i]);
                switch (args[i])
                {
                    case "--server": server = Next(); break;
                    case "--time-source": timeSource = Next(); break;
                    case "--render-node": renderNode = true; break;
                    case "--data": data = Next(); break;
                    case "--start-scene":
                        // int.Parse throws FormatException for non-numbers, which the catch below
                        // turns into a usage error.
                        scene = int.Parse(Next());
                        if (scene != 0 && scene != 1)
                            throw new ArgumentException("--start-scene must be 0 or 1");
                        break;
                    case "--screen":
                        // "1280x720" gives a width of 1280 and a height of 720. A value without
                        // 'x' makes wh[1] throw IndexOutOfRangeException, which is also caught
                        // below.
                        string[] wh = Next().Split('x');
                        width = int.Parse(wh[0]);
                        height = int.Parse(wh[1]);
                        break;
                    case "-h":
                    case "--help":
                        Console.WriteLine(Usage);
                        return 0;
                    default:
                        // Only one positional argument is allowed: a second one, or any unknown
                        // "--" option, is an error. "-" does not start with "--", so it is
                        // accepted as the script and means stdin.
                        if (args[i].StartsWith("--") || script != null)
                            throw new ArgumentException("unexpected argument " + args[i]);
                        script = args[i];
                        break;
                }
            }
        }
        catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException)
        {
            Console.Error.WriteLine(e.Message);
            Console.Error.WriteLine(Usage);
            return 2;
        }
        // UTF-8 without a byte-order mark, so piped output does not begin with BOM bytes.
        Console.OutputEncoding = new UTF8Encoding(false);
        // Setup must run before the scene is loaded.
        Scenes.Setup(data, server, renderNode, width, height, timeSource);
        EngineLoop.LoadSceneNow(scene);
        // The hint is only printed; the script runs either way.
        if (!Scenes.RunUntil(1))
            Console.WriteLine("the start screen waits (online): the line `ui StartButton` opens the editor");
        // With no script, or with "-", lines are read from standard input.
        using (TextReader reader = script == null || script == "-" ? Console.In : new StreamReader(script))
            new InputScript(Console.Out).Run(reader);
        // Errors on script lines do not change the exit code; this point is reached at end of
        // input or once a quit is requested.
        EngineLoop.Quit();
        // 退出时发出的请求（GameEnd）发完再结束进程，最多 2 秒
        for (int i = 0; i < 200 && EngineLoop.WebRequestsPending; i++)
            System.Threading.Thread.Sleep(10);
        return 0;
    }
}
