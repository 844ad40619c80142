/*
 * Replays the input lines from example.txt in a Harness started with 0 and checks the dumped
 * scene: two bricks at fixed grid positions, the select tool active and example.cad written. The
 * assembly attribute runs every test class one at a time.
 */
using System;
using System.IO;
using System.Linq;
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
}
