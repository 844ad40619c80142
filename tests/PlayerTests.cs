using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using StandInServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PlayerTests
{
    static readonly string[] Example = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "example.txt"));

    [Fact]
    public void ExampleReachesEditorAndReopensTheTwoBricks()
    {
        using var h = new Harness(0);
        Assert.True(h.ReachedEditor);
        Assert.True(h.Run(Example), h.Output.ToString());
        var blocks = h.Dump().Where(l => l.StartsWith("block ")).ToList();
        Assert.Equal(2, blocks.Count);
        Assert.Contains(" 3001 21 pos=(-0.40,0.00,-1.20) ", blocks[0]);
        Assert.Contains(" 3003 21 pos=(-0.40,0.96,-0.40) ", blocks[1]);
        Assert.Equal("state SelectState", h.Dump()[2]);
        Assert.True(File.Exists(Path.Combine(h.DataDir, "example.cad")));
    }

    [Fact]
    public void StartScreenAsksTheServerStandInThenLoadsTheEditor()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var options = Options.Parse(new[] { "--port", port.ToString(), "--no-stdin" }, Server.Now());
        var server = new Server(options);
        var thread = new Thread(server.Run) { IsBackground = true };
        thread.Start();
        try
        {
            for (int i = 0; i < 100 && !Listening(port); i++)
                Thread.Sleep(20);
            using var h = new Harness(0, "http://127.0.0.1:" + port);
            Assert.True(h.ReachedEditor);
            Assert.Equal(options.ContestEnd, Global.BlockBoxTime.endtime);
        }
        finally
        {
            server.Stop();
        }
    }

    static bool Listening(int port)
    {
        try
        {
            using var client = new TcpClient("127.0.0.1", port);
            return true;
        }
        catch (SocketException)
        {
            return false;
        }
    }

    [Fact]
    public void BadLineIsReportedWithItsNumberAndSkipped()
    {
        using var h = new Harness();
        Assert.False(h.Run("# comment", "", "frames two", "ui 3001", "click 1080 515"));
        Assert.Contains("line 3: 'two' is not a count", h.Output.ToString());
        Assert.Single(h.Creator.Blocks);
    }
}
