// Build instructions: steps made from the model, step tiles and thumbnails, manual pages and their elements, the pages file, the PDF export.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using iTextSharp.text.pdf;
using TelnoTix;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each test builds the three-brick model, opens the guide editor with GuideButton, lets 3 frames
/// run, and then replays its own lines. G is the GuideUI singleton.
/// </summary>
public class GuideTests
{
    // bricks 1 and 3 on the ground, brick 2 on the studs of brick 1; then the guide editor
    static readonly string[] Model = { "ui 3001", "click 1080 515", "ui 3003", "click 1080 530", "ui 3001", "click 900 515" };

    static Harness Guide(params string[] lines)
    {
        var h = new Harness();
        // If any line is bad, the test fails with the log output attached.
        Assert.True(h.Run(Model.Concat(new[] { "ui GuideButton", "frames 3" }).Concat(lines).ToArray()), h.Output.ToString());
        return h;
    }

    static GuideUI G => GuideUI.Instance;
    /// <summary>
    /// Lists the StepUI tiles under StepRoot in child order. Inactive tiles and tiles holding no
    /// step are skipped.
    /// </summary>
    static List<StepUI> Tiles() => G.StepRoot.Cast<Transform>().Select(t => t.GetComponent<StepUI>()).Where(s => s.gameObject.activeSelf && s.Step != null).ToList();
    /// <summary>
    /// Gives each step's sorted part ids, with steps separated by "|". An empty step shows as
    /// nothing between bars, e.g. "1,3||2".
    /// </summary>
    static string Steps() => string.Join("|", G.Steps.Select(s => string.Join(",", s.Parts.Keys.OrderBy(i => i))));
    static string Visible(Harness h) => string.Join(",", h.Creator.Blocks.Values.Where(b => b.Visible).Select(b => b.InstanceID).OrderBy(i => i));
    static List<PageElementUI> Elements(int page = 0) => G.Pages[page].elements;
    /// <summary>
    /// Finds the first element of the given type on the page currently shown.
    /// </summary>
    static PageElementUI El(PageElementType t) => Elements(G.CurrentPage).First(e => e.ElementType == t);
    /// <summary>
    /// The last child under the Blockshow target holds the preview model built most recently.
    /// </summary>
    static Transform Preview() => G.Blockshow.Targer.Cast<Transform>().Last();

    [Fact]
    public void StepsAreTheModelsLayersFromTheBottomUp()
    {
        // Bricks 1 and 3 on the ground form step 0, and brick 2, on brick 1's studs, forms step 1.
        using var h = Guide();
        Assert.Equal("1,3|2", Steps());
        Assert.Equal(new[] { 0, 1 }, G.Steps.Select(s => s.Index));
        // Each part's StepID matches the single step whose Parts contain it.
        Assert.All(G.Parts.Values, p => Assert.Equal(G.Steps.Single(s => s.Parts.ContainsKey(p.InstanceId)).StepID, p.StepID));
        Assert.True(G.Finished);
        Assert.Equal(2, Tiles().Count);
    }

    [Fact]
    public void SelectingAStepShowsOnlyItsBricksAndLeavingShowsAll()
    {
        // Turning on the first tile's toggle selects step 0 and shows only its bricks.
        using var h = Guide("ui StepTile(Clone) on");
        Assert.Equal("1,3", Visible(h));
        Assert.Same(G.Steps[0], G.CurrentStep);
        // Turning on the second tile switches the first one off and shows only brick 2.
        Tiles()[1].GetComponent<Toggle>().isOn = true;
        Assert.Equal("2", Visible(h));
        Assert.False(Tiles()[0].GetComponent<Toggle>().isOn);
        // Leaving the guide makes every brick visible and turns guide mode off.
        h.Run("ui ExitGuideButton");
        Assert.Equal("1,2,3", Visible(h));
        Assert.False(Global.GuideMode);
    }

    [Fact]
    public void SelectedBrickMovesIntoTheStepAndThatStepIsShown()
    {
        // Brick 2 is moved into step 0. Step 1 stays as an empty step, and step 0's tile is
        // switched on.
        using var h = Guide("click 1080 530", "ui AddPartsButton");
        Assert.Equal("1,2,3|", Steps());
        Assert.Equal(G.Steps[0].StepID, G.Parts[2].StepID);
        Assert.True(Tiles()[0].GetComponent<Toggle>().isOn);
        Assert.Equal("1,2,3", Visible(h));
    }

    [Fact]
    public void BricksFromSeveralStepsLeaveEachOfThemForTheChosenStep()
    {
        using var h = Guide("ui InsertStepButton");
        // Bricks from steps 0 and 1 all move into the inserted step at index 1. Brick 3 stays in
        // step 0, and the last step is left empty.
        Command.CmdSetSelection(new List<int> { 1, 2 });
        Tiles()[1].AddSelectedParts();
        Assert.Equal("3|1,2|", Steps());
        Assert.Equal(G.Steps[1].StepID, G.Parts[1].StepID);
    }

    [Fact]
    public void InsertedStepIsEmptyAfterItsTileAndARemovedFirstStepGoesIntoTheNext()
    {
        using var h = Guide("ui InsertStepButton");
        // The new empty step is placed after the first step, and the indices are renumbered 0, 1,
        // 2.
        Assert.Equal("1,3||2", Steps());
        Assert.Equal(new[] { 0, 1, 2 }, G.Steps.Select(s => s.Index));
        Assert.Same(G.Steps[1], Tiles()[1].Step);
        // Deleting the first step moves its bricks into the empty step after it, which becomes
        // step 0.
        h.Run("ui DelStepButton");
        Assert.Equal("1,3|2", Steps());
        Assert.Equal(G.Steps[0].StepID, G.Parts[3].StepID);
        Assert.Equal(2, Tiles().Count);
    }

    [Fact]
    public void RemovedStepGoesIntoThePreviousOneAndTheLastStepStays()
    {
        using var h = Guide("ui InsertStepButton");
        GuideStep inserted = G.Steps[1];
        // Removing the last step moves brick 2 into the previous step, so the inserted step object
        // itself remains at index 1. A frame lets the tiles update.
        Tiles()[2].RemoveStep();
        h.Run("frames 1");
        Assert.Equal("1,3|2", Steps());
        Assert.Same(inserted, G.Steps[1]);
        Tiles()[1].RemoveStep();
        h.Run("frames 1");
        // Once one step is left, removing it changes nothing, and a single tile remains.
        Tiles()[0].RemoveStep();
        h.Run("frames 1");
        Assert.Equal("1,2,3", Steps());
        Assert.Single(Tiles());
    }

    [Fact]
    public void EachTileShowsItsOwnThumbnailAndChangedStepsAreRenderedAgain()
    {
        using var h = Guide();
        var tiles = Tiles();
        // Each tile's RawImage shows its own 256-wide render texture.
        Assert.All(tiles, t => Assert.Same(t.Rendertexture, t.Img.texture));
        Assert.NotSame(tiles[0].Rendertexture, tiles[1].Rendertexture);
        Assert.Equal(256, tiles[0].Rendertexture.width);
        // the queue is done: the preview holds the last step rendered (step 2), the camera is free
        Assert.Null(G.Blockshow.GetComponent<Camera>().targetTexture);
        // Only step 2's 3003 is in the preview, because it was rendered last.
        Assert.Equal(new[] { "3003" }, Preview().GetComponentsInChildren<BlockInstance>().Select(b => b.name));
        // Moving brick 2 into step 0 makes that step render again, and its preview then holds
        // three bricks.
        h.Run("click 1080 530", "ui AddPartsButton", "frames 3");
        Assert.Equal(3, Preview().GetComponentsInChildren<BlockInstance>().Length);
    }

    [Fact]
    public void RightPressOnAStepTileRendersItsPictureAgain()
    {
        // A right press on the first tile renders step 0 again: the preview holds its two 3001
        // bricks, and the camera still targets that tile's texture.
        using var h = Guide("point StepTile(Clone) down right");
        Assert.Equal(new[] { "3001", "3001" }, Preview().GetComponentsInChildren<BlockInstance>().Select(b => b.name));
        Assert.Same(Tiles()[0].Rendertexture, G.Blockshow.GetComponent<Camera>().targetTexture);
    }

    [Fact]
    public void ThePartListMakesNoBrickInGuideMode()
    {
        // In guide mode, picking 3003 and clicking adds no brick, and nothing is logged as an
        // exception.
        using var h = Guide("ui 3003", "click 1080 600", "ui AddPartsButton", "frames 2");
        Assert.Equal(3, h.Creator.Blocks.Count);
        Assert.DoesNotContain("Exception", h.Output.ToString());
    }

    [Fact]
    public void PageGetsTextBrickImagePartsImageArrowAndFrame()
    {
        using var h = Guide("click 1080 530", "ui TextInput Step one", "ui AddTextButton", "ui AddBlockImageButton", "ui AddPartsImageButton",
            "ui AddArrowButton", "ui AddFrameButton", "frames 3");
        // An arrow adds a start and an end element, and a frame adds a top-left and a bottom-right
        // corner.
        Assert.Equal("TextBox,BlockImage,PartsImage,ArrowStart,ArrowEnd,RectTopLeft,RectBottomRigth", string.Join(",", Elements().Select(e => e.ElementType)));
        Assert.Equal("Step one", El(PageElementType.TextBox).GetComponent<Text>().text);
        var bi = El(PageElementType.BlockImage);
        // The brick image takes the selected brick's part and material.
        Assert.Equal("3003/21", bi.BlockId + "/" + bi.MaterialId);
        Assert.Same(bi.Rendertexture, bi.GetComponent<RawImage>().texture);
        Assert.Equal(new[] { 2 }, El(PageElementType.PartsImage).InstanceIDs);
        // The start and corner elements hold the ID of their partner element.
        Assert.Equal(El(PageElementType.ArrowEnd).ID, El(PageElementType.ArrowStart).ArrowEndID);
        Assert.Equal(El(PageElementType.RectBottomRigth).ID, El(PageElementType.RectTopLeft).RectBottomRightID);
        // Counts the children of the arrow's line and of the frame's lines: 3 and 4.
        Assert.Equal(3, LineCount<GuideLine>());
        Assert.Equal(4, LineCount<GuideFrame>());
    }

    /// <summary>
    /// The exact-type check is needed because T derives from GuideLine, so a search for GuideLine
    /// also finds GuideFrame objects.
    /// </summary>
    static int LineCount<T>() where T : GuideLine => UnityEngine.Object.FindObjectsOfType<T>().Single(g => g.GetType() == typeof(T)).transform.childCount;

    [Fact]
    public void ImagesAndTextNeedTheirSourceAndPartsImageFallsBackToTheChosenStep()
    {
        // With no selection, no chosen step and empty text, none of the three add buttons creates
        // an element.
        using var h = Guide("click 1500 900", "ui TextInput", "ui AddTextButton", "ui AddBlockImageButton", "ui AddPartsImageButton");
        Assert.Empty(Elements());
        // Once step 1 is chosen, the parts image takes that step's bricks.
        Tiles()[1].GetComponent<Toggle>().isOn = true;
        h.Run("ui AddPartsImageButton");
        Assert.Equal(new[] { 2 }, El(PageElementType.PartsImage).InstanceIDs);
    }

    [Fact]
    public void SelectedPartsImageTurnsBy45ResizesAndIsDeleted()
    {
        using var h = Guide("click 1080 530", "ui AddPartsImageButton", "frames 2");
        var e = El(PageElementType.PartsImage);
        int small = e.Rendertexture.width;
        Vector2 shown = (e.transform as RectTransform).sizeDelta;
        // Pressing on the element puts CheckBoxUI at its position and shows its size, 540, in the
        // pixel field.
        h.Run("point PartsImage down");
        Assert.True(CheckBoxUI.Instance.gameObject.activeSelf);
        Assert.Equal(e.transform.localPosition, CheckBoxUI.Instance.transform.localPosition);
        Assert.Equal("540", G.PixelInputField.text);
        Assert.True(h.Run("ui TurnLeftButton", "ui TurnUpwardsButton", "ui PixelInput 1080", "frames 2"), h.Output.ToString());
        // Each turn button sets an angle of 90. Size 1080 doubles the render texture within 16 px,
        // while the shown rectangle stays within 12 of its old size.
        Assert.Equal((90f, 90f, 1080), (e.AngleX, e.AngleY, e.SizeInPixel));
        Assert.InRange(e.Rendertexture.width, 2 * small - 16, 2 * small + 16);
        Assert.InRange(((e.transform as RectTransform).sizeDelta - shown).magnitude, 0, 12);
        // Delete removes the element, hides the check box, and disables every control.
        Assert.True(h.Run("ui DelElementButton"), h.Output.ToString());
        Assert.Empty(Elements());
        Assert.False(CheckBoxUI.Instance.gameObject.activeSelf);
        Assert.False(G.DelElementBtn.interactable || G.TurnLeftBtn.interactable || G.PixelInputField.interactable);
    }

    [Fact]
    public void EachSelectionEnablesOnlyItsControlsAndDeleteActsOnTheLastSelected()
    {
        using var h = Guide("ui TextInput Hi", "ui AddTextButton", "ui AddArrowButton", "click 1080 530", "ui AddBlockImageButton");
        // A brick image enables the pixel size input but not the turn buttons.
        h.Run("point BlockImage down");
        Assert.True(G.PixelInputField.interactable);
        Assert.False(G.TurnLeftBtn.interactable);
        // A text box enables only Delete.
        h.Run("point TextBox down");
        Assert.True(G.DelElementBtn.interactable);
        Assert.False(G.PixelInputField.interactable || G.TurnUpwardsBtn.interactable);
        // Delete acts on the last element pressed. Deleting the arrow end removes the whole arrow,
        // its start and its line object.
        Assert.True(h.Run("point ArrowEnd down", "ui DelElementButton", "frames 1"), h.Output.ToString());
        Assert.Equal("TextBox,BlockImage", string.Join(",", Elements().Select(e => e.ElementType)));
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<GuideLine>());
    }

    [Fact]
    public void PagesAreWrittenOutAndReadBackWithTheirLinks()
    {
        using var h = Guide("click 1080 530", "ui TextInput One", "ui AddTextButton", "ui AddArrowButton", "ui AddPageButton", "ui AddBlockImageButton",
            "ui AddPartsImageButton", "ui AddFrameButton", "ui ExitGuideButton");
        // The model was never saved, so leaving the guide writes the pages to Guide.json in the
        // data path.
        string file = Path.Combine(Application.dataPath, "Guide.json");
        // PageElementConverter rebuilds each element as its own typed class, which the type names
        // below depend on.
        var pages = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Page>>(File.ReadAllText(file), new PageElementConverter());
        Assert.Equal("TextBox,ArrowStart,ArrowEnd|BlockImage,PartsImage,RectTopLeft,RectBottomRigth",
            string.Join("|", pages.Select(p => string.Join(",", p.Elements.Select(e => e.GetType().Name)))));
        // Each element stores the index of its page.
        Assert.All(pages[1].Elements, e => Assert.Equal(1, e.PageIndex));
        h.Run("ui GuideButton", "frames 2");
        Assert.Equal(2, G.Pages.Count);
        Assert.Equal(0, G.CurrentPage);
        Assert.Equal("One", El(PageElementType.TextBox).GetComponent<Text>().text);
        // The arrow end's default offset of (60, -60) survives the round trip.
        Assert.Equal(new Vector3(60, -60, 0), El(PageElementType.ArrowEnd).transform.localPosition);
        var line = UnityEngine.Object.FindObjectsOfType<GuideLine>().Single(g => g.GetType() == typeof(GuideLine));
        // The arrow's line is linked again to the reloaded end element.
        Assert.Same(El(PageElementType.ArrowEnd), line.Points[1]);
        // The page input counts from 1, so "2" shows the second page.
        h.Run("ui PageInput 2");
        Assert.Equal("3003", El(PageElementType.BlockImage).BlockId);
        Assert.Equal(new[] { 2 }, El(PageElementType.PartsImage).InstanceIDs);
        Assert.Equal(El(PageElementType.RectBottomRigth).ID, El(PageElementType.RectTopLeft).RectBottomRightID);
    }

    [Fact]
    public void SavedModelKeepsItsPagesBesideItAndPartsImagesLoseRemovedBricks()
    {
        using var h = new Harness();
        string cad = Path.Combine(h.DataDir, "m.cad");
        // The model is saved to m.cad first. Then a parts image of brick 2 is added.
        Assert.True(h.Run(Model.Concat(new[] { "answer " + cad, "ui SaveButton", "ui GuideButton", "click 1080 530", "ui AddPartsImageButton" }).ToArray()));
        // A second parts image holds bricks 1 and 2.
        Command.CmdSetSelection(new List<int> { 1, 2 });
        h.Run("ui AddPartsImageButton", "ui ExitGuideButton");
        // For a saved model the pages go beside it as m.guide.json, and Guide.json is not written.
        Assert.True(File.Exists(Path.Combine(h.DataDir, "m.guide.json")));
        Assert.False(File.Exists(Path.Combine(Application.dataPath, "Guide.json")));
        h.Run("click 1080 530", "key Delete", "ui GuideButton", "frames 2");
        // After brick 2 is deleted, the image that held only brick 2 is gone, and the other image
        // keeps brick 1.
        Assert.Equal("1", string.Join(";", Elements().Select(e => string.Join(",", e.InstanceIDs))));
    }

    [Fact]
    public void PagesMadeBeforeTheFirstSaveGoWithTheModelAndSaveAsCopiesThem()
    {
        using var h = Guide("ui TextInput Early", "ui AddTextButton", "ui ExitGuideButton");
        // Saving moves pages made before the first save beside the model, so they reload with it.
        Assert.True(h.Run("answer " + Path.Combine(h.DataDir, "late.cad"), "ui SaveButton", "ui GuideButton", "frames 2"));
        Assert.Equal("Early", El(PageElementType.TextBox).GetComponent<Text>().text);
        Assert.True(h.Run("ui ExitGuideButton", "answer " + Path.Combine(h.DataDir, "copy.cad"), "ui SaveAsButton"));
        // Save As copies the pages for copy.cad and keeps late.guide.json.
        Assert.True(File.Exists(Path.Combine(h.DataDir, "late.guide.json")) && File.Exists(Path.Combine(h.DataDir, "copy.guide.json")));
    }

    [Fact]
    public void ManualIsExportedWithOnePdfPagePerPageAlsoAfterACancelledExport()
    {
        // Puts the arrow on page 1 and the text "Three" on page 3 of three pages.
        using var h = Guide("ui AddArrowButton", "ui AddPageButton", "ui AddPageButton", "ui TextInput Three", "ui AddTextButton");
        string pdf = Path.Combine(h.DataDir, "manual.pdf");
        // The first export is cancelled. The second writes the PDF within 10 frames.
        Assert.True(h.Run("answer cancel", "ui ExportPdfButton", "answer " + pdf, "ui ExportPdfButton", "frames 10"), h.Output.ToString());
        Assert.DoesNotContain("Exception", h.Output.ToString());
        // The log holds the export's completion message.
        Assert.Contains("手册导出完成", h.Output.ToString());
        Assert.True(PdfDocument.Over);
        var reader = new PdfReader(pdf);
        Assert.Equal(3, reader.NumberOfPages);
        reader.Close();
        // the last page stays drawn on the PDF page (font size + 10)
        Text t = G.Pdf.PdfRoot.GetComponentInChildren<Text>();
        // 34 is the edit text's size 24 plus 10.
        Assert.Equal(("Three", 34), (t.text, t.fontSize));
    }

    [Fact]
    public void PdfPageDrawsEveryElementAtTwiceTheEditPageScale()
    {
        using var h = Guide("click 1080 530", "ui TextInput T", "ui AddTextButton", "ui AddBlockImageButton", "ui AddArrowButton", "ui AddFrameButton", "frames 3");
        var bi = El(PageElementType.BlockImage);
        // The brick image is moved to (100, 50) to check that DrawPage doubles its position.
        bi.transform.localPosition = new Vector3(100, 50, 0);
        G.Pdf.DrawPage(G.Pages[0]);
        var drawn = G.Pdf.PdfRoot.transform.Cast<Transform>().Where(c => c.gameObject.activeSelf).ToList();
        // The 3 arrow lines and the 4 frame lines are each drawn as "Line" objects, 7 in total.
        Assert.Equal(7, drawn.Count(c => c.name == "Line"));
        Transform img = drawn.Single(c => c.GetComponent<RawImage>() != null);
        Assert.Equal(new Vector3(200, 100, 0), img.localPosition);
        float shown = (bi.transform as RectTransform).sizeDelta.x;
        // The drawn width is twice the shown width, within 16.
        Assert.InRange((img as RectTransform).sizeDelta.x, 2 * shown - 16, 2 * shown + 16);
    }
}
