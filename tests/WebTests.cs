// The start-up check against the server stand-in, the contest countdown, accounts, GameEnd on quit and the
// render job (render panel -> server -> render node -> picture back to the client), run through the Player's scenes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class WebTests
{
    // the server stand-in in-process on a free port
    sealed class StandIn : IDisposable
    {
        public readonly StandInServer.Options Options;
        public readonly string Url;
        readonly StandInServer.Server server;

        public StandIn(params string[] args)
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            Options = StandInServer.Options.Parse(new[] { "--port", port.ToString() }.Concat(args).ToArray(), StandInServer.Server.Now());
            server = new StandInServer.Server(Options);
            new Thread(server.Run) { IsBackground = true }.Start();
            // no request before it listens: one that comes while HttpListener.Start runs crashes the process
            var listener = typeof(StandInServer.Server).GetField("listener", BindingFlags.NonPublic | BindingFlags.Instance);
            for (int i = 0; i < 100 && !(listener.GetValue(server) is HttpListener { IsListening: true }); i++)
                Thread.Sleep(20);
        }

        public string Get(string path)
        {
            try { using var c = new HttpClient(); return c.GetStringAsync(Url + path).Result; }
            catch (AggregateException) { return null; }
        }

        public List<UserLoginData> Log() => server.Log();

        public void Dispose() => server.Stop();
    }

    // frames paced like a player until done (web replies take real time)
    static bool Until(Func<bool> done, double seconds = 15)
    {
        for (var clock = Stopwatch.StartNew(); !done() && clock.Elapsed.TotalSeconds < seconds; Thread.Sleep(5))
            EngineLoop.RunFrame();
        return done();
    }

    // runs one of WebInterface's coroutines as the program would and returns what its callback got
    static object Call(Func<Action<object>, IEnumerator> request)
    {
        object got = null;
        bool called = false;
        Creator.Instance.StartCoroutine(request(r => { got = r; called = true; }));
        Assert.True(Until(() => called));
        return got;
    }

    static bool Logged(Harness h, string line) => h.Output.ToString().Split('\n').Any(l => l.Trim() == line);

    static Text UITimeText() => GameObject.Find("UITime").GetComponent<Text>();

    [Fact]
    public void OnlineStartUpWaitsForStartTakesTheContestTimesAndTheCountdownRunsToThem()
    {
        using var s = new StandIn("--contest-minutes", "4");
        using var h = new Harness(0, s.Url);
        // online: the start screen waits for its Start button
        Assert.False(h.ReachedEditor);
        Assert.Equal(WorkingType.网络, Global.WorkingMode);
        Assert.Equal(s.Options.ContestEnd, Global.BlockBoxTime.endtime);
        Assert.Equal(s.Options.ContestStart, Global.BlockBoxTime.starttime);
        h.Run("ui StartButton", "frames 3");
        Assert.NotNull(Creator.Instance);
        h.Run("ui ContestButton", "frames 2");
        Assert.True(Global.ContestMode);
        Assert.Matches("^0:0[34]:[0-5][0-9]$", UITimeText().text);
        Assert.Equal(Color.red, UITimeText().color); // 300 s or less left: the warning
        Assert.False(Logged(h, "post"));
    }

    [Fact]
    public void WithoutTheTimeSourceTheStartUpOpensTheEditorInLocalMode()
    {
        using var s = new StandIn();
        using var h = new Harness(0, s.Url, "http://127.0.0.1:9/");
        Assert.True(h.ReachedEditor);
        Assert.Equal(WorkingType.本地, Global.WorkingMode);
    }

    [Fact]
    public void OfflineStartUpOpensTheEditorInLocalModeWhereTheContestIsOverAtOnce()
    {
        Global.WorkingMode = WorkingType.网络;
        Global.BlockBoxTime = new BlockBoxTimeData { endtime = Global.GetCurrentTime() + 3600 };
        using var h = new Harness(0);
        Assert.True(h.ReachedEditor);
        Assert.Equal(WorkingType.本地, Global.WorkingMode);
        Assert.Equal(-1, Global.BlockBoxTime.endtime);
        h.Run("ui ContestButton", "frames 2");
        Assert.True(Logged(h, "post")); // CmdExitContestMode: no end time, no contest time
    }

    [Fact]
    public void GameEndIsSentOnQuitWithTheInstanceCursor()
    {
        using var s = new StandIn();
        string cursor;
        using (var h = new Harness(1, s.Url))
        {
            h.Run("ui 3001", "click 1080 515");
            cursor = Creator.InstanceCursor.ToString();
        }
        Assert.True(Until(() => s.Log().Any(e => e.type == WebLogType.离开)));
        var end = s.Log().Single(e => e.type == WebLogType.离开);
        Assert.Equal(cursor, end.blockinstancecursor);
        Assert.Equal(SystemInfo.deviceUniqueIdentifier, end.userid);
    }

    [Fact]
    public void RegisterAndLoginWithKnownAndUnknownUsers()
    {
        using var s = new StandIn();
        using var h = new Harness(1, s.Url);
        var ann = (UserData)Call(cb => WebInterface.Register("ann", "pw 1", "render, pdf", cb));
        Assert.Equal(new[] { "render", "pdf" }, ann.featurelist);
        Assert.Null(Call(cb => WebInterface.Register("ann", "other", "", cb)));
        Assert.Equal("ann", ((UserData)Call(cb => WebInterface.Login("ann", "pw 1", cb)))._id);
        Assert.Null(Call(cb => WebInterface.Login("bob", "pw 1", cb)));
    }

    [Fact]
    public void AServerThatAnswersWithAnErrorPageGivesNoUserAndLocalModeOnce()
    {
        using var s = new StandIn();
        using var h = new Harness(1, s.Url);
        WebInterface.serverURL = s.Url + "gone/"; // 404 "not found" for every request; the time source still answers
        Assert.Null(Call(cb => WebInterface.Login("ann", "pw", cb)));
        Assert.Null(Call(cb => WebInterface.Register("ann", "pw", "", cb)));
        var modes = new List<WorkingType>();
        bool done = false;
        IEnumerator Ask() { yield return WebInterface.WebReGetTime(modes.Add); done = true; }
        Creator.Instance.StartCoroutine(Ask());
        Assert.True(Until(() => done));
        Assert.Equal(new[] { WorkingType.本地 }, modes);
    }

    [Fact]
    public void WithoutServerTheRequestsAnswerNothing()
    {
        using var h = new Harness(1);
        Assert.Null(Call(cb => WebInterface.Login("ann", "pw", cb)));
        Assert.Null(Call(cb => WebInterface.Register("ann", "pw", null, cb)));
        Assert.Null(Call(cb => WebInterface.GetNeedRenderData(cb)));
        Assert.Null(Call(cb => WebInterface.GetPic(cb)));
        object state = null;
        Creator.Instance.StartCoroutine(WebInterface.GetDataState(d => state = d));
        Assert.True(Until(() => state != null));
        Assert.Equal(DataState.NULL, state);
    }

    [Fact]
    public void RenderJobGoesFromThePanelToTheRenderNodeAndBackAsAPicture()
    {
        using var s = new StandIn();
        using var h = new Harness(1, s.Url);
        string builds = h.DataDir + "\\Builds\\"; // the code's folder name; on Linux one folder beside the data folder
        try
        {
            // the view turned before the job: the job carries that view's pose
            h.Run("ui 3001", "click 1080 515", "drag 900 500 1100 650 right", "ui RenderPanelButton", "ui SizeDropdown 8");
            Assert.Equal(288, UnityEngine.Object.FindObjectOfType<RenderImageUI>().RenderView.texture.height); // 1920 x 1080: the 16:9 preview
            h.Run("ui SizeDropdown 3", "ui LightDropdown 5");
            SendData send = UnityEngine.Object.FindObjectOfType<SendData>();
            Assert.StartsWith("Light_5", send.LightPoint.GetChild(send.LightPoint.childCount - 1).name);
            Transform view = Camera.main.transform;
            (Vector3 position, Quaternion rotation) = (view.position, view.rotation);
            h.Run("ui RenderButton", "ui RenderButton"); // the second one while the first is pending: refused
            string id = PlayerPrefs.GetString("renderid");
            Assert.Equal(2, Directory.GetFiles(builds).Length);
            Assert.True(Until(() => s.Get("GetDataState?_id=" + id) == "接收完成"));

            // the render node takes the job, renders a blank picture and uploads it
            Scenes.Setup(Path.Combine(h.DataDir, "node"), s.Url, true);
            EngineLoop.LoadSceneNow(1);
            Assert.True(Until(() => s.Get("GetDataState?_id=" + id) == "可以下载"));
            Transform rig = GameObject.Find("CameraRig").transform;
            Assert.True((position - rig.position).magnitude < 1e-3f);
            Assert.True(Quaternion.Angle(rotation, rig.rotation) < 0.01f);
            Assert.StartsWith("light_5", GameObject.Find("LightPoint").transform.GetChild(0).name);
            Assert.Single(Creator.Instance.Blocks);

            // jobs without settings, with a size that is none, with a model that is none: each ends and the node takes
            // the next; the next job's picture is written beside its own files
            string[] files = Directory.GetFiles(builds).OrderBy(f => f).ToArray(); // Model.cad, RenderSetting.json
            byte[] model = File.ReadAllBytes(files[0]), setting = File.ReadAllBytes(files[1]);
            void Send(string job, params (string name, byte[] data)[] parts)
            {
                PlayerPrefs.SetString("renderid", job);
                foreach (var (name, data) in parts)
                    Assert.True((bool)Call(cb => WebInterface.UpLoadData(ok => cb(ok), data, parts.Length, name)));
            }
            Send("nosetting", ("Model.cad.aceb", model));
            Send("badsize", ("RenderSetting.json.aceb", Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(setting).Replace("512x288", "big"))), ("Model.cad.aceb", model));
            Send("badmodel", ("RenderSetting.json.aceb", setting), ("Model.cad.aceb", setting));
            Send("second", ("RenderSetting.json.aceb", setting), ("Model.cad.aceb", model));
            Assert.True(Until(() => s.Get("GetDataState?_id=second") == "可以下载"));
            Assert.Single(Directory.GetFiles(Path.Combine(h.DataDir, "node") + "\\builder\\/second", "*.png"));

            // the client, started again on its data folder, sees the job finished and shows the picture
            Scenes.Setup(h.DataDir, s.Url, false);
            EngineLoop.LoadSceneNow(1);
            send = UnityEngine.Object.FindObjectOfType<SendData>();
            Assert.True(Until(() => send.downloadpic.texture != null));
            Assert.Equal((512, 288), (send.downloadpic.texture.width, send.downloadpic.texture.height));
            Assert.Equal("", PlayerPrefs.GetString("renderid"));
        }
        finally
        {
            Directory.Delete(builds, true);
        }
    }

    [Fact]
    public void RenderNodeAsksOnceAtATimeAndAsksAgainAfterAJobWithoutFilesOrWithAFileThatFails()
    {
        var silent = new TcpListener(IPAddress.Loopback, 0); // takes the request, never answers
        silent.Start();
        using var h = new Harness(1);
        Scenes.Setup(Path.Combine(h.DataDir, "node"), "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/", true);
        EngineLoop.LoadSceneNow(1);
        int Count(string line) => h.Output.ToString().Split('\n').Count(l => l.Trim() == line);
        EngineLoop.RunFrames(400); // over six seconds: the first request still waits
        Assert.Equal(1, Count("请求数据"));
        silent.Stop(); // now it fails: 无数据
        var take = typeof(RenderPic).GetMethod("CallBackGetNeedRenderData", BindingFlags.NonPublic | BindingFlags.Instance);
        foreach (string paths in new[] { "[]", "['Assets/Resources/job/gone.aceb']" })
        {
            Assert.True(Until(() => Count("无数据") == Count("请求数据")));
            take.Invoke(UnityEngine.Object.FindObjectOfType<RenderPic>(), new[] { JsonConvert.DeserializeObject("{_id:'job',pathlist:" + paths + "}", take.GetParameters()[0].ParameterType) });
            int asked = Count("请求数据");
            Assert.True(Until(() => Count("请求数据") > asked, 5));
        }
    }
}
