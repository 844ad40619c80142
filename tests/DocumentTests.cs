// Undo/redo, the tool states (delete, clone, hide, paint, colour picker), copy and paste, the .cad file, BOM, .lxf, contest mode.
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Ionic.Zip;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test starts a new editor through Harness, replays scripted input lines on it, and checks
/// the document through the short strings built by the helpers below. The expected values assume
/// that ids count up from 1 in the order bricks are made and are never reused.
/// </summary>
public class DocumentTests
{
    // 2x4 brick (id 1) in the middle of the view
    static readonly string[] One = { "ui 3001", "click 1080 515" };
    // plus a 2x2 brick (id 2) on its studs
    static readonly string[] Stacked = One.Concat(new[] { "ui 3003", "click 1080 530" }).ToArray();
    // plus a 2x2 brick (id 2) beside it, nothing selected
    static readonly string[] Apart = One.Concat(new[] { "ui 3003", "click 1200 515", "click 1500 900" }).ToArray();

    /// <summary>
    /// Runs the setup lines on a fresh Harness. If any line is bad, the test fails at once and
    /// shows the collected log, instead of failing later at an unrelated assertion.
    /// </summary>
    static Harness Editor(params string[] lines)
    {
        var h = new Harness();
        Assert.True(h.Run(lines), h.Output.ToString());
        return h;
    }

    /// <summary>
    /// Sorts ids in ascending order so the string does not depend on dictionary order, e.g. "1,2".
    /// An empty document gives "".
    /// </summary>
    static string Ids(Harness h) => string.Join(",", h.Creator.Blocks.Keys.OrderBy(i => i));
    /// <summary>
    /// Orders by InstanceID, so each place in the string matches an id: "23,21" means brick 1 has
    /// material 23 and brick 2 has 21.
    /// </summary>
    static string Colors(Harness h) => string.Join(",", h.Creator.Blocks.Values.OrderBy(b => b.InstanceID).Select(b => b.MaterialId));
    /// <summary>
    /// Gives "v" for a visible brick and "-" for a hidden one, in id order.
    /// </summary>
    static string Visible(Harness h) => string.Join(",", h.Creator.Blocks.Values.OrderBy(b => b.InstanceID).Select(b => b.Visible ? "v" : "-"));
    /// <summary>
    /// The "F2" format gives the two-decimal strings the tests compare against, such as "(-0.40,
    /// 0.96, -0.40)".
    /// </summary>
    static string Pos(Harness h, int id) => h.Creator.Blocks[id].transform.position.ToString("F2");
    static string State(Harness h) => InputScript.StateName(h.Creator);

    [Fact]
    public void DeleteKeyAndDeleteToolRemoveBricksAndUndoRedoBringsThemBack()
    {
        // After the setup only id 1 is left, so the click at 1080 540 hit the upper brick 2 before
        // Delete removed it.
        using var h = Editor(Stacked.Concat(new[] { "key 1", "click 1080 540", "key Delete" }).ToArray());
        Assert.Equal("1", Ids(h));
        h.Run("key Z ctrl");
        Assert.Equal("1,2", Ids(h));
        // Undo puts brick 2 back on brick 1's studs, at height 0.96.
        Assert.Equal("(-0.40, 0.96, -0.40)", Pos(h, 2));
        // Redo deletes brick 2 again, and then a DeleteTool click removes brick 1, which empties
        // the document.
        h.Run("key Y ctrl", "ui DeleteTool", "click 1080 515");
        Assert.Equal("", Ids(h));
        h.Run("key Z ctrl");
        Assert.Equal("1", Ids(h));
        // Undoing a tool deletion keeps the editor in the delete tool's state.
        Assert.Equal("DeleteState", State(h));
    }

    [Fact]
    public void DeletedBrickFreesTheStudsItSatOnAndUndoTakesThemAgain()
    {
        // The new 2x2 dropped where brick 2 was gets id 3 and lands at the same spot, so deleting
        // brick 2 freed those studs.
        using var h = Editor(Stacked.Concat(new[] { "key 1", "click 1080 540", "key Delete", "ui 3003", "click 1080 530" }).ToArray());
        Assert.Equal("SelectState", State(h));
        Assert.Equal("(-0.40, 0.96, -0.40)", Pos(h, 3));
        // The two undos remove brick 3 and bring brick 2 back, so the next 2x2 finds the studs
        // taken.
        h.Run("key Z ctrl", "key Z ctrl", "ui 3003", "click 1080 530");
        Assert.Equal("MoveState", State(h)); // the studs are taken again: no place to drop it
        // Escape drops the brick being moved without creating it, so no id is added.
        h.Run("key Escape");
        Assert.Equal("1,2", Ids(h));
    }

    [Fact]
    public void CloneToolCopiesTheClickedBrickOrTheWholeSelection()
    {
        // The drag box selects both bricks. A clone click on brick 1, which is in the selection,
        // copies the whole selection, so ids 3 and 4 appear.
        using var h = Editor(Apart.Concat(new[] { "drag 900 300 1400 700", "ui CloneTool", "click 1080 515", "click 1300 400" }).ToArray());
        Assert.Equal("1,2,3,4", Ids(h));
        Assert.Equal("CloneState", State(h));
        // The second clone click copies only the clicked brick: a single new id 5, a 3001.
        h.Run("click 1080 515", "click 1500 300");
        Assert.Equal("1,2,3,4,5", Ids(h));
        Assert.Equal("3001", h.Creator.Blocks[5].Ref.ID);
        // Each clone is one undo step, so two undos remove brick 5 and then bricks 3 and 4
        // together.
        h.Run("key Z ctrl", "key Z ctrl");
        Assert.Equal("1,2", Ids(h));
        // Redo brings back the two-brick clone as one step.
        h.Run("key Y ctrl");
        Assert.Equal("1,2,3,4", Ids(h));
    }

    [Fact]
    public void HideToolHidesBricksAndShowHiddenShowsThemAllWithUndo()
    {
        using var h = Editor(Apart.Concat(new[] { "ui HideTool", "click 1080 515" }).ToArray());
        Assert.Equal("-,v", Visible(h));
        // Shift+Z undoes here just as Ctrl+Z does, and Shift+Y redoes.
        h.Run("key Z shift");
        Assert.Equal("v,v", Visible(h));
        h.Run("key Y shift", "click 1200 515");
        Assert.Equal("-,-", Visible(h));
        // Escape leaves the hide tool. Show Hidden makes every brick visible, and one Ctrl+Z hides
        // both bricks again as a single step.
        h.Run("key Escape", "ui ShowHiddenButton");
        Assert.Equal("v,v", Visible(h));
        h.Run("key Z ctrl");
        Assert.Equal("-,-", Visible(h));
    }

    [Fact]
    public void PaintToolPaintsTheClickedBrickAndASwatchPaintsTheSelection()
    {
        // New bricks are 21 by default. The paint colour button and swatch 23 set the paint
        // colour, and a PaintTool click paints only brick 1.
        using var h = Editor(Apart.Concat(new[] { "ui PaintColorButton", "ui 23", "ui PaintTool", "click 1080 515" }).ToArray());
        Assert.Equal("23,21", Colors(h));
        h.Run("key Z ctrl");
        Assert.Equal("21,21", Colors(h));
        // With both bricks selected, picking swatch 24 from the paint colour button paints the
        // whole selection at once, without a tool click.
        h.Run("key Y ctrl", "key Escape", "drag 900 300 1400 700", "ui PaintColorButton", "ui 24");
        Assert.Equal("24,24", Colors(h));
        h.Run("key Z ctrl"); // each brick gets its own old colour back
        Assert.Equal("23,21", Colors(h));
    }

    [Fact]
    public void ColourPickerTakesABricksColourForPaintAndTheBlockColourSetsNewBricks()
    {
        // The block colour button sets the colour of bricks made afterwards: brick 1 is made with
        // 23 and brick 2 with 28.
        using var h = Editor("ui BlockColorButton", "ui 23", "ui 3001", "click 1080 515", "ui BlockColorButton", "ui 28", "ui 3003", "click 1200 515");
        Assert.Equal("23,28", Colors(h));
        // A picker click on brick 1 takes its colour and switches the editor to PaintState.
        h.Run("ui ColorPickerTool", "click 1080 515");
        Assert.Equal("PaintState", State(h));
        // The paint tool icon takes the picked material's colour, written here as 0-255 components
        // divided by 255.
        Assert.Equal(new Color(30 / 255f, 90 / 255f, 168 / 255f), UnityEngine.Object.FindObjectOfType<PaintTool>().Icon.color);
        // The next click paints brick 2 with the picked colour, 23.
        h.Run("click 1200 515");
        Assert.Equal("23,23", Colors(h));
    }

    [Fact]
    public void MoveAndCreateUndoRedoAndANewStepDropsTheRedoBranch()
    {
        // The first click clears the selection. The drag then carries brick 2 off brick 1 onto the
        // ground (y 0), and the click drops it there.
        using var h = Editor(Stacked.Concat(new[] { "click 1500 900", "drag 1080 530 1250 530", "click 1250 530" }).ToArray());
        Assert.Equal("(6.80, 0.00, -5.20)", Pos(h, 2));
        h.Run("key Z ctrl");
        Assert.Equal("(-0.40, 0.96, -0.40)", Pos(h, 2));
        h.Run("key Y ctrl");
        Assert.Equal("(6.80, 0.00, -5.20)", Pos(h, 2));
        // Two undos reverse the move and then the creation of brick 2, which leaves only brick 1.
        h.Run("ui UndoButton", "ui UndoButton");
        Assert.Equal("1", Ids(h));
        // Creating a brick after the undos drops the redo branch: the new brick takes id 3,
        // RedoButton brings nothing back, and the queue holds two steps.
        h.Run("ui 3003", "click 1300 400", "ui RedoButton");
        Assert.Equal("1,3", Ids(h));
        Assert.Equal(2, h.Creator.ActionQueue.Count);
    }

    [Fact]
    public void CtrlCCtrlVPastesTheSelectionKeepingItsShape()
    {
        // The first Ctrl+V, with nothing copied yet, adds nothing. The drag selects the stack,
        // Ctrl+C copies it, and Ctrl+V with a click places the copy as ids 3 and 4.
        using var h = Editor(Stacked.Concat(new[] { "key V ctrl", "drag 900 300 1400 700", "key C ctrl", "key V ctrl", "click 1300 400" }).ToArray());
        Assert.Equal("1,2,3,4", Ids(h));
        // The pasted pair keeps the stack's offset of (0, 0.96, 0.8) between its two bricks,
        // within 0.01.
        Vector3 d = h.Creator.Blocks[4].transform.position - h.Creator.Blocks[3].transform.position;
        Assert.True((d - new Vector3(0, 0.96f, 0.8f)).magnitude < 0.01f, d.ToString());
        // The whole paste is a single undo step.
        h.Run("key Z ctrl");
        Assert.Equal("1,2", Ids(h));
    }

    [Fact]
    public void NewSaveSaveAsAndOpenKeepInstanceIdsAndAskBeforeDroppingChanges()
    {
        // a.cad is saved holding only brick 2. The "answer" line supplies the file dialog's reply
        // before the key that opens the dialog.
        using var h = Editor(Apart.Concat(new[] { "ui DeleteTool", "click 1080 515", "key Escape", "answer a.cad", "key S ctrl" }).ToArray());
        Assert.False(h.Creator.Document.HaveUnsaveChange);
        h.Run("ui 3001", "click 1080 515");
        Assert.True(h.Creator.Document.HaveUnsaveChange);
        // Cancelling the unsaved-changes prompt stops New, so bricks 2 and 3 remain.
        h.Run("msgbox cancel", "ui NewButton");
        Assert.Equal("2,3", Ids(h));
        // Save As clears the unsaved flag, so the following New runs without asking.
        h.Run("answer b.cad", "ui SaveAsButton", "ui NewButton");
        Assert.Equal("", Ids(h));
        // Opening a.cad restores brick 2 under its saved id 2 and at its saved position.
        h.Run("answer a.cad", "ui OpenButton");
        Assert.Equal("2", Ids(h));
        Assert.Equal("(3.60, 0.00, -4.40)", Pos(h, 2));
        h.Run("answer b.cad", "ui OpenButton");
        Assert.Equal("2,3", Ids(h));
        Assert.Equal(Path.Combine(h.DataDir, "b.cad"), Global.SaveFilePath);
        bool? ok = null;
        File.WriteAllText(Path.Combine(h.DataDir, "bad.cad"), "not a zip");
        // For a file that is not a zip, Load reports false through the callback and leaves the
        // document as it was.
        h.Creator.Load(Path.Combine(h.DataDir, "bad.cad"), r => ok = r);
        Assert.False(ok);
        Assert.Equal("2,3", Ids(h));
        h.Run("answer bad.cad", "ui OpenButton", "key S ctrl"); // a file that did not open is not saved over
        Assert.Equal(Path.Combine(h.DataDir, "b.cad"), Global.SaveFilePath);
        // Ctrl+S after the failed open left bad.cad's bytes untouched.
        Assert.Equal("not a zip", File.ReadAllText(Path.Combine(h.DataDir, "bad.cad")));
    }

    [Fact]
    public void ImportAddsTheBricksOfABlocksFileAsOneStep()
    {
        using var h = Editor(One);
        var t = new Template();
        // Both bricks carry InstanceId 1 in the file, at x 8 and x 12 with material 24.
        foreach (var (id, x) in new[] { ("3001", 8f), ("3003", 12f) })
            t.Blocks.Add(new BlockNode { BlockId = id, InstanceId = 1, MaterialId = "24", Position = new Vector3(x, 0, 8), Rotation = Quaternion.identity });
        using (var f = File.Create(Path.Combine(h.DataDir, "two.blocks")))
            new XmlSerializer(typeof(Template)).Serialize(f, t);
        // This file holds a root element that does not deserialize as a Template.
        File.WriteAllText(Path.Combine(h.DataDir, "bad.blocks"), "<Creation/>");
        h.Run("answer bad.blocks", "ui ImportButton");
        // The failed import is logged with the "[Import]" tag, and the bricks are unchanged (the
        // next check still sees 1 before "two.blocks").
        Assert.Contains("[Import]", h.Output.ToString());
        h.Run("answer two.blocks", "ui ImportButton");
        // The imported bricks get new ids 2 and 3 despite their shared InstanceId, keep material
        // 24, and become the selection.
        Assert.Equal("1,2,3", Ids(h));
        Assert.Equal("21,24,24", Colors(h));
        Assert.Equal("2,3", string.Join(",", h.Creator.SelectedBlocks.Keys.OrderBy(i => i)));
        h.Run("key Z ctrl");
        Assert.Equal("1", Ids(h));
    }

    [Fact]
    public void RecentFilesListSavedAndOpenedFilesNewestFirstAndReopenThem()
    {
        // Saves a.cad with brick 1, saves an empty model as b.cad, reopens a.cad, then clears with
        // New; Recent0, the newest entry, reopens a.cad.
        using var h = Editor(One.Concat(new[] { "answer a.cad", "ui SaveAsButton", "ui NewButton", "answer b.cad", "ui SaveAsButton", "answer a.cad", "ui OpenButton", "ui NewButton", "ui Recent0" }).ToArray());
        Assert.Equal("1", Ids(h));
        // The recent list is written to Assets/setting.ini under the data folder, with File0 the
        // newest.
        string ini = File.ReadAllText(Path.Combine(h.DataDir, "Assets", "setting.ini"));
        Assert.Contains("File0=" + Path.Combine(h.DataDir, "a.cad"), ini);
        Assert.Contains("File1=" + Path.Combine(h.DataDir, "b.cad"), ini);
        // Reopening a.cad moved it to the front instead of adding a second entry, so only two
        // entries exist.
        Assert.DoesNotContain("File2", ini);
        // Recent1 opens b.cad, which was saved empty.
        h.Run("ui Recent1");
        Assert.Equal("", Ids(h));
    }

    [Fact]
    public void ThumbnailIsReadFromACadAndNotFromOtherFiles()
    {
        using var h = Editor(One.Concat(new[] { "answer a.cad", "key S ctrl" }).ToArray());
        var tex = new Texture2D(2, 2);
        // LoadImage replaces the 2x2 texture with the PNG bytes read from inside the .cad, which
        // are 256 wide.
        Assert.True(tex.LoadImage(Command.CmdLoadThumbnailFromFile(Path.Combine(h.DataDir, "a.cad"))));
        Assert.Equal(256, tex.width);
        File.WriteAllText(Path.Combine(h.DataDir, "x.cad"), "x");
        // A file that is not a zip yields null rather than an exception.
        Assert.Null(Command.CmdLoadThumbnailFromFile(Path.Combine(h.DataDir, "x.cad")));
    }

    [Fact]
    public void BomHasOneRowPerPartAndColourWithItsCount()
    {
        // Builds two 3001 and 3003 bricks in 21, a second 3003 in 21, then a third 3003 in 23, and
        // exports the BOM.
        using var h = Editor(Apart.Concat(new[] { "ui 3003", "click 1300 400", "ui BlockColorButton", "ui 23", "ui 3003", "click 1000 300", "answer bom.csv", "ui ExportBOMButton" }).ToArray());
        var rows = File.ReadAllLines(Path.Combine(h.DataDir, "bom.csv"));
        // Skip(1) drops the header. One row per part and colour, ordered by part then colour,
        // ending with the count.
        Assert.Equal(new[] { "3001,Brick 2x4,21,Bright Red,1", "3003,Brick 2x2,21,Bright Red,2", "3003,Brick 2x2,23,Bright Blue,1" }, rows.Skip(1));
    }

    [Fact]
    public void LxfBrickListComesFromImage100Lxfml()
    {
        // A unique temporary folder, deleted in the finally block even when an assertion fails.
        string dir = Path.Combine(Path.GetTempPath(), "lxf-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            string path = Path.Combine(dir, "m.lxf");
            using (var zip = new ZipFile())
            {
                zip.AddEntry("IMAGE100.PNG", new byte[] { 1 });
                zip.AddEntry("IMAGE100.LXFML", "<?xml version=\"1.0\"?>\n<LXFML versionMajor=\"5\">\n  <Meta/>\n  <Bricks cameraRef=\"0\">\n"
                    + "    <Brick refID=\"0\" designID=\"3001\"><Part refID=\"0\" designID=\"3001\" materials=\"21\"><Bone refID=\"0\" transformation=\"1,0,0,0,1,0,0,0,1,0,0,0\"/></Part></Brick>\n"
                    + "    <Brick refID=\"1\" designID=\"3003\"><Part refID=\"1\" designID=\"3003\" materials=\"23,0\"><Bone refID=\"1\" transformation=\"1,0,0,0,1,0,0,0,1,0.8,0.96,0\"/></Part></Brick>\n"
                    + "  </Bricks>\n</LXFML>");
                zip.Save(path);
            }
            // Load reads the bricks from the IMAGE100.LXFML entry. The materials string stays
            // unsplit, so "23,0" comes back as written.
            var bricks = LoadLDDFile.Load(path);
            Assert.Equal(new[] { "0 3001 21", "1 3003 23,0" }, bricks.Select(b => b.refID + " " + b.designID + " " + b.materials));
            // The bone's transformation string is kept exactly as it appears in the file.
            Assert.Equal("1,0,0,0,1,0,0,0,1,0.8,0.96,0", bricks[1].transformation);
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void ContestModeClearsTheModelTagsSavesAndRefusesToOpenFilesUntilItsEnd()
    {
        using var h = Editor(One.Concat(new[] { "answer a.cad", "ui SaveButton" }).ToArray());
        // The contest ends one hour (3600 seconds) after the current time.
        Global.BlockBoxTime = new BlockBoxTimeData { endtime = Global.GetCurrentTime() + 3600 };
        h.Run("ui ContestButton");
        Assert.True(Global.ContestMode);
        Assert.Equal("", Ids(h));
        // Open is refused during the contest. The next brick takes id 2, and the model is saved as
        // b.cad.
        h.Run("answer a.cad", "ui OpenButton", "ui 3003", "click 1080 515", "answer b.cad", "ui SaveAsButton");
        Assert.Equal("2", Ids(h)); // a.cad was not opened
        // The saved .cad is a zip protected with Global.PW. Its Creation.xml carries the contest
        // tag.
        using (var zip = ZipFile.Read(Path.Combine(h.DataDir, "b.cad")))
        {
            zip.Password = Global.PW;
            var xml = new MemoryStream();
            zip["Creation.xml"].Extract(xml);
            Assert.Equal("balanced", ((Creation)new XmlSerializer(typeof(Creation)).Deserialize(new MemoryStream(xml.ToArray()))).Tag);
        }
        // Stops the clock's repeating invokes and blanks its text, so that only set_Minimuum can
        // fill it in.
        var time = GameObject.Find("UITime").GetComponent<UITime>();
        time.CancelInvoke();
        time.GetComponent<UnityEngine.UI.Text>().text = "";
        time.set_Minimuum(); // the countdown's twin start shows the time left too
        h.Run("frames 60");
        // After 60 frames the text shows one hour left, or a little less, in h:mm:ss.
        Assert.Matches(@"^(1:00:00|0:59:\d\d)$", time.GetComponent<UnityEngine.UI.Text>().text);
        // Once the contest mode is left, Open works again.
        Command.CmdExitContestMode();
        h.Run("answer a.cad", "ui OpenButton");
        Assert.Equal("1", Ids(h)); // after the contest a.cad opens
    }

    [Fact]
    public void SaveDialogWorksWithoutTheRecentFileList()
    {
        using var h = Editor(One);
        // Unity destroys objects only at the end of a frame, which is why "frames 1" runs before
        // the dialogs.
        UnityEngine.Object.Destroy(BlockINI.Instance);
        h.Run("frames 1", "answer a.cad", "ui SaveAsButton", "answer b.cad", "ui SaveAsButton");
        Assert.True(File.Exists(Path.Combine(h.DataDir, "b.cad")));
    }
}
