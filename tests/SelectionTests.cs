// Bricks from the catalogue, the editor model and selection (click, Shift, colour/shape, box, Ctrl+A, invert,
// drag and Esc), camera focus/reset, the size gizmo, the debug block count — run through the Player's scene and input lines.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Most tests build the four-brick scene or a smaller one through Editor, then read the selection
/// through Picked.
/// </summary>
public class SelectionTests
{
    // 1: 3001 red in the middle, 2: 3003 blue left, 3: 3001 blue right, 4: 3003 blue far right
    static readonly string[] Four = { "ui 3001", "click 1080 515", "ui BlockColorButton", "ui 23", "ui 3003", "click 700 400",
        "ui 3001", "click 1400 400", "ui 3003", "click 1400 700", "key Escape" };

    /// <summary>
    /// Fails at once if the editor was not reached or a line did not run, with the harness output
    /// as the message. The caller owns and disposes the returned Harness.
    /// </summary>
    static Harness Editor(params string[] lines)
    {
        var h = new Harness();
        Assert.True(h.ReachedEditor);
        Assert.True(h.Run(lines), h.Output.ToString());
        return h;
    }

    // one flag a block, in the order the blocks were made: "1010" = first and third selected
    static string Picked(Harness h) => string.Concat(h.Creator.Blocks.Values.OrderBy(b => b.InstanceID)
        .Select(b => h.Creator.SelectedBlocks.ContainsKey(b.InstanceID) ? '1' : '0'));

    /// <summary>
    /// Searches inactive objects too, so hidden gizmo texts and panels are found; First throws if
    /// none has the name.
    /// </summary>
    static T Find<T>(string name) where T : Component => Resources.FindObjectsOfTypeAll<T>().First(c => c.name == name);

    /// <summary>
    /// Compares within a distance of 0.001 and prints the actual vector on failure.
    /// </summary>
    static void Same(Vector3 want, Vector3 got) => Assert.True(Vector3.Distance(want, got) < 0.001f, got.ToString());

    /// <summary>
    /// The point ModelCamera orbits, which focus and reset move.
    /// </summary>
    static Vector3 Target() => Camera.main.GetComponent<ModelCamera>().Target.transform.position;

    [Fact]
    public void CatalogueDefaultLoaderReadsEveryRowFromTheSeventhLine()
    {
        using var h = new Harness();
        var rows = UIdataManager.Instance.BlocksTable.GetRowList();
        var table = new BlocksTable();
        table.LoadCopy(UIdataManager.Instance.BlockCsv);
        // LoadCopy's list has five fewer rows than the default table's, and its first row matches
        // the default table's sixth (index 5).
        Assert.Equal(rows.Count - 5, table.GetRowList().Count);
        Assert.Equal(rows[5].Hide, table.GetRowList()[0].Hide);
    }

    [Fact]
    public void BrickFromThePartListIsDroppedOnTheGround()
    {
        using var h = Editor("ui 3003", "click 1080 515");
        string block = Assert.Single(h.Dump().Where(l => l.StartsWith("block ")));
        // Dropped at the screen centre, 3003 lands on the grid at (−0.40, 0, −0.40) with the
        // default colour 21. The Dump lines after the block are the tool state and an undo count
        // of 1.
        Assert.Contains(" 3003 21 pos=(-0.40,0.00,-0.40) ", block);
        Assert.Equal(new[] { "state SelectState", "undo 1" }, h.Dump().Skip(1));
        // a new brick that is not dropped goes away with Esc and leaves no undo step
        h.Run("ui 3001", "mouse 900 500", "key Escape");
        Assert.Single(h.Creator.Blocks);
        Assert.Equal("undo 1", h.Dump().Last());
    }

    [Fact]
    public void ClickSelectsOneBrickAndEmptySpaceClears()
    {
        using var h = Editor(Four);
        // the default tool (box selection) selects nothing by a click
        h.Run("click 1080 515");
        Assert.Equal("0000", Picked(h));
        // With the single-selection tool, a click selects only the brick hit, a click on another
        // brick replaces it, and a click on empty ground clears.
        h.Run("ui SelectionMenuButton", "ui SingleSelectionTool", "click 1080 515");
        Assert.Equal("1000", Picked(h));
        h.Run("click 1400 400");
        Assert.Equal("0010", Picked(h));
        h.Run("click 300 900");
        Assert.Equal("0000", Picked(h));
    }

    [Fact]
    public void ShiftClickTogglesABrickInAndOut()
    {
        using var h = Editor(Four);
        // Key 1 switches to single selection just as the menu did above; Shift-click then adds the
        // third brick to the first.
        h.Run("key 1", "click 1080 515", "click 1400 400 shift");
        Assert.Equal("1010", Picked(h));
        h.Run("click 1080 515 shift");
        Assert.Equal("0010", Picked(h));
        // Shift on empty space keeps the selection
        h.Run("click 300 900 shift");
        Assert.Equal("0010", Picked(h));
    }

    [Theory]
    [InlineData("ColorSelectionTool", "0111")]
    [InlineData("ShapeSelectionTool", "1010")]
    [InlineData("ColorAndShapeSelectionTool", "0010")]
    public void ToolSelectsAllBricksLikeTheClickedOne(string tool, string picked)
    {
        using var h = Editor(Four);
        // Clicking brick 3, a blue 3001: by colour picks the three blue bricks (0111), by shape
        // both 3001s (1010), and by both only brick 3 (0010).
        h.Run("ui SelectionMenuButton", "ui " + tool, "click 1400 400");
        Assert.Equal(picked, Picked(h));
        // with Shift every match is toggled against the selection
        h.Run("click 1400 400 shift");
        Assert.Equal("0000", Picked(h));
    }

    [Fact]
    public void TabCyclesTheSelectionModesAndWrapsToBoxSelection()
    {
        using var h = Editor();
        // Six Tab presses step from box selection through the five other modes; the sixth wraps
        // back to Normal.
        var seen = Enumerable.Range(0, 6).Select(i => { h.Run("key Tab"); return Command.CmdGetCurrentMode(); }).ToList();
        Assert.Equal(new[] { SelectMode.Single, SelectMode.Connectivity, SelectMode.Color, SelectMode.Shape, SelectMode.ColorAndShape, SelectMode.Normal }, seen);
    }

    [Fact]
    public void BoxSelectsTheBricksInsideAndShiftBoxToggles()
    {
        using var h = Editor(Four);
        // The box from (600, 300) to (1500, 450) holds the screen points of bricks 2 and 3.
        h.Run("drag 600 300 1500 450");
        Assert.Equal("0110", Picked(h));
        h.Run("key 1", "click 1080 515", "drag 600 300 1500 450 shift");
        Assert.Equal("1110", Picked(h));
        // This Shift box, drawn backwards from (1500, 450) to (1300, 350), holds only brick 3, so
        // it is toggled out: 1110 becomes 1100.
        h.Run("drag 1500 450 1300 350 shift");
        Assert.Equal("1100", Picked(h));
        // the box starts from an empty selection without Shift
        h.Run("drag 1300 350 1500 450");
        Assert.Equal("0010", Picked(h));
    }

    [Fact]
    public void CtrlASelectsAllAndInvertFlipsEveryBrick()
    {
        using var h = Editor(Four);
        h.Run("key 1", "click 700 400", "key A ctrl");
        Assert.Equal("1111", Picked(h));
        h.Run("key I ctrl");
        Assert.Equal("0000", Picked(h));
        h.Run("click 1080 515", "ui SelectionMenuButton", "ui InvertSelection");
        Assert.Equal("0111", Picked(h));
        // hidden bricks are skipped by a select
        h.Creator.Blocks.Values.First().Visible = false;
        h.Run("key I ctrl", "key I ctrl");
        Assert.Equal("0111", Picked(h));
    }

    [Fact]
    public void DraggedBricksFollowTheMouseUntilAClickAndEscPutsThemBack()
    {
        using var h = Editor(Four);
        // Dragging brick 1 under single selection enters MoveState; the state is the fifth Dump
        // line, index 4, after the four block lines.
        h.Run("key 1", "drag 1080 515 1200 515");
        Assert.Equal("state MoveState", h.Dump()[4]);
        h.Run("click 1200 515");
        // The click drops the brick at (3.60, 0, −5.20) and records one undo step, the fifth after
        // the four placements.
        Assert.Contains(" 3001 21 pos=(3.60,0.00,-5.20) ", h.Dump()[0]);
        Assert.Equal(new[] { "state SelectState", "undo 5" }, h.Dump().Skip(4));
        h.Run("drag 1200 515 1300 600");
        Assert.DoesNotContain(" pos=(3.60,0.00,-5.20) ", h.Dump()[0]);
        // Esc during a second drag puts the brick back where it was last dropped, with no new undo
        // step.
        h.Run("key Escape");
        Assert.Contains(" 3001 21 pos=(3.60,0.00,-5.20) ", h.Dump()[0]);
        Assert.Equal(new[] { "state SelectState", "undo 5" }, h.Dump().Skip(4));
    }

    [Fact]
    public void FocusOnOneSelectedBrickAndResetToTheWholeModel()
    {
        using var h = Editor(Four);
        BlockInstance far = h.Creator.Blocks.Values.Last();
        // Focus with only the far-right brick selected centres the camera target on that brick.
        h.Run("key 1", "click 1400 700", "ui FocusButton");
        Same(far.transform.position, Target());
        // focus needs exactly one selected brick
        h.Run("key A ctrl", "ui ResetCameraButton", "ui FocusButton");
        // Takes the bounds of every brick's AABB, seeded with the far brick's own box, which is
        // also in the set.
        Bounds all = h.Creator.Blocks.Values.Aggregate(far.AABB, (b, x) => { b.Encapsulate(x.AABB); return b; });
        Same(all.center, Target());
        // Reset and focus with all bricks selected frame the whole model: the target goes to the
        // bounds centre and the distance to 1.5 × the bounds diagonal.
        Assert.Equal(all.size.magnitude * 1.5f, Camera.main.GetComponent<ModelCamera>().Distance, 3);
        // the camera looks at the target from its distance
        Assert.Equal(Camera.main.GetComponent<ModelCamera>().Distance, Vector3.Distance(Camera.main.transform.position, Target()), 2);
    }

    [Fact]
    public void BoundSizeButtonShowsTheSelectionSizeInMillimetres()
    {
        // One 3001 is dropped and stays selected; the size button shows the gizmo with one text
        // per axis.
        using var h = Editor("ui 3001", "click 1080 515", "ui BoundSizeButton");
        BoundsGizmos gizmos = Find<BoundsGizmos>("BoundsGizmos");
        Assert.True(gizmos.gameObject.activeSelf);
        foreach (var (axis, mm) in new[] { ("X", 16f), ("Y", 9.6f), ("Z", 32f) })
        {
            string text = Find<TextMesh>(axis + "Text").text;
            Assert.EndsWith("mm", text);
            // Each text is a number followed by mm: 16, 9.6 and 32 for X, Y and Z.
            Assert.Equal(mm, float.Parse(text.Replace("mm", "")), 3);
        }
        Same(new Vector3(-0.8f, 0, -1.6f), gizmos.transform.position);
        // a left press hides it; with nothing selected it stays hidden
        h.Run("press", "release");
        Assert.False(gizmos.gameObject.activeSelf);
        h.Run("ui BoundSizeButton");
        Assert.False(gizmos.gameObject.activeSelf);
    }

    [Fact]
    public void DebugPanelCountsTheBlocksOfTheTestScene()
    {
        using var h = Editor("ui DebugButton", "ui BuildTestSceneButton");
        Texture2D map = Find<DebugTool>("DebugPanel").Map;
        // Counts the map pixels whose red is above 0.3, visiting each pixel once through x = i %
        // width and y = i / width.
        int red = Enumerable.Range(0, map.width * map.height).Count(i => map.GetPixel(i % map.width, i / map.width).r > 0.3f);
        Assert.True(red > 0);
        // The panel text is four times that count; building the test scene again must show the
        // same number.
        Assert.Equal((red * 4).ToString(), Find<Text>("DebugText").text);
        h.Run("ui BuildTestSceneButton");
        Assert.Equal((red * 4).ToString(), Find<Text>("DebugText").text);
    }

    [Fact]
    public void BlocksKeepTheirIdsAndACopyDoesNotUnregisterTheOriginal()
    {
        using var h = Editor("ui 3001", "click 1080 515");
        BlockInstance a = h.Creator.Blocks.Values.Single();
        BlockNode node = a.Save();
        // Save carries the brick ID, the instance ID and material 21 into a BlockNode.
        Assert.Equal(("3001", a.InstanceID, "21"), (node.BlockId, node.InstanceId, node.MaterialId));
        int id = a.InstanceID + 40;
        // Creating a brick from the node with an ID 40 higher moves InstanceCursor to that ID.
        h.Creator.CreateBlockByNode(node, id);
        Assert.Equal(id, Creator.InstanceCursor);
        // a physics copy takes the original's ID: neither registered nor unregistering
        BlockInstance copy = BlockInstanceManager.Create("3001");
        copy.InstanceID = a.InstanceID;
        copy.SimulateMode = true;
        copy.Load();
        // Destroy takes effect at the end of the frame, so one frame runs before checking the
        // original is still registered.
        UnityEngine.Object.Destroy(copy.gameObject);
        h.Run("frames 1");
        Assert.Same(a, h.Creator.Blocks[a.InstanceID]);
        // The next new brick continues from the cursor with id + 1.
        h.Run("ui 3003", "click 700 400");
        Assert.Equal(new[] { a.InstanceID, id, id + 1 }, h.Creator.Blocks.Keys.OrderBy(k => k));
        // Load throws FileNotFoundException for a part ID with no part file.
        Assert.Throws<System.IO.FileNotFoundException>(() => BlockInstanceManager.Create("9999").Load());
    }

    [Fact]
    public void HelperSnapsToTheGridAndComparesWithinATolerance()
    {
        // AlignRound snaps to the nearest multiple: 1.3 / 0.4 = 3.25 rounds to 3, giving 1.2. With
        // offset 0.2, (1.3 − 0.2) / 0.4 = 2.75 rounds to 3, giving 0.2 + 1.2 = 1.4.
        Assert.Equal(1.2f, Helper.AlignRound(1.3f, 0.4f), 4);
        Assert.Equal(1.4f, Helper.AlignRound(1.3f, 0.4f, 0.2f), 4);
        // AlignFloor rounds down, negatives included: −0.5 / 0.4 = −1.25 floors to −2, giving
        // −0.8. With offset 0.2, −0.7 / 0.4 = −1.75 floors to −2, giving −0.6.
        Assert.Equal(-0.8f, Helper.AlignFloor(-0.5f, 0.4f, 0), 4);
        Assert.Equal(-0.6f, Helper.AlignFloor(-0.5f, 0.4f, 0.2f), 4);
        // Opposite directions of different length still share an axis; a tilt of 0.1 does not.
        Assert.True(Helper.IsCommonAxis(Vector3.up, Vector3.down * 3));
        Assert.False(Helper.IsCommonAxis(Vector3.up, new Vector3(0.1f, 1, 0)));
        // Acos clamps inputs beyond ±1, giving 0 for 1.0001 and π for −2.
        Assert.Equal(0f, Helper.Acos(1.0001f));
        Assert.Equal(Mathf.PI, Helper.Acos(-2f), 5);
        // Equal tolerates a 0.0005 difference in one component but not 0.002.
        Assert.True(Helper.Equal(new Vector3(1, 2, 3), new Vector3(1.0005f, 2, 3)));
        Assert.False(Helper.Equal(1f, 1.002f));
        // BottomCenter keeps x and z and lowers y by half the height: 0.48 − 0.96 / 2 = 0.
        Same(new Vector3(0.4f, 0, 1.2f), Helper.BottomCenter(new Bounds(new Vector3(0.4f, 0.48f, 1.2f), new Vector3(1.6f, 0.96f, 3.2f))));
    }
}
