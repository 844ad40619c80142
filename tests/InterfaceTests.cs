// Settings, tools, tabs, tips, tutorial, templates, tags, show mode: through the Player's scene and input lines.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Every test opens its own Harness in a using block, so it is disposed when the test ends. Objects
/// are found by GameObject name, and each line passed to Run stands for a UI press, click, key,
/// drag or frame step.
/// </summary>
public class InterfaceTests
{
    /// <summary>
    /// Resources.FindObjectsOfTypeAll returns inactive objects too, so panels can be found before
    /// they open. First throws when no Transform has the name; when several share a name, the first
    /// one returned wins.
    /// </summary>
    static GameObject Go(string name) => Resources.FindObjectsOfTypeAll<Transform>().First(t => t.name == name).gameObject;
    static T Get<T>(string name) => Go(name).GetComponent<T>();
    /// <summary>
    /// The settings file is Assets/setting.ini inside the harness data folder. Tests check it by
    /// substring, so the order of keys and any other lines don't matter.
    /// </summary>
    static string Ini(Harness h) => File.ReadAllText(Path.Combine(h.DataDir, "Assets", "setting.ini"));
    /// <summary>
    /// Gives null when no clip has been recorded as played, which is how the sound test sees
    /// silence.
    /// </summary>
    static string Clip() => EngineLoop.LastPlayedClip?.name;
    /// <summary>
    /// Sums the absolute red, green and blue differences and ignores alpha; the 0.01 bound absorbs
    /// byte rounding such as 250/255.
    /// </summary>
    static void Near(Color want, Color got) => Assert.True(Math.Abs(want.r - got.r) + Math.Abs(want.g - got.g) + Math.Abs(want.b - got.b) < 0.01f);
    /// <summary>
    /// Reads the colour of the Image on the child named Icon; a missing child ends in a
    /// NullReferenceException rather than a failed assert.
    /// </summary>
    static Color Icon(string name) => Go(name).transform.Find("Icon").GetComponent<Image>().color;

    [Fact]
    public void SoundToggleSilencesTheProgram()
    {
        using var h = new Harness();
        // With sound off, switching to the template tab must leave no played clip. With sound on
        // again, the next tab switch plays the clip named SwitchList.
        Assert.True(h.Run("ui SettingsButton", "ui SoundToggle off", "ui TemplateTab on"));
        Assert.Null(Clip());
        h.Run("ui SoundToggle on", "ui PartsTab on");
        Assert.Equal("SwitchList", Clip());
    }

    [Fact]
    public void OutlineToggleHidesTheEdgesOfEveryBlock()
    {
        using var h = new Harness();
        // Picks brick 3001 from the part list and drops it at the screen point, giving exactly one
        // block whose EdgeRender the outline toggle switches.
        h.Run("ui 3001", "click 1080 515", "ui SettingsButton", "ui OutlineToggle off");
        BlockInstance b = h.Creator.Blocks.Values.Single();
        Assert.False(b.EdgeRender.enabled);
        h.Run("ui OutlineToggle on");
        Assert.True(b.EdgeRender.enabled);
    }

    [Fact]
    public void QualitySwitchesAntialiasingThenTheSideLight()
    {
        using var h = new Harness();
        // Quality 0 turns both off, 1 turns on antialiasing only, and 2 adds the side light. The
        // settings button is pressed before and after each slider move, opening the panel and
        // closing it again.
        foreach (var (q, msaa, light) in new[] { (0, false, false), (1, true, false), (2, true, true) })
        {
            h.Run("ui SettingsButton", "ui QualitySlider " + q, "ui SettingsButton");
            Assert.Equal(msaa, Camera.main.allowMSAA);
            Assert.Equal(light, h.Creator.SideLight.enabled);
        }
    }

    [Fact]
    public void WheelAndPanSpeedsScaleTheCamera()
    {
        using var h = new Harness();
        h.Run("ui SettingsButton", "ui WheelSpeedSlider 20", "ui TranslationSpeedSlider 0.1", "ui SettingsButton");
        ModelCamera cam = Camera.main.GetComponent<ModelCamera>();
        h.Run("scroll 0.1");
        // Expects a start distance of 40 cut by scroll × wheel speed × 0.1: 40 × (1 − 0.1 × 20 ×
        // 0.1) = 32.
        Assert.Equal(40f * (1 - 0.1f * 20 * 0.1f), cam.Distance, 3);
        Vector3 start = cam.Target.transform.position;
        h.Run("drag 900 500 1000 500 middle");
        // A 100-pixel middle-button drag moves the target by pixels × pan speed × distance × 0.04,
        // here 100 × 0.1 × 32 × 0.04 = 12.8 units.
        Assert.Equal(100 * 0.1f * cam.Distance * 0.04f, (cam.Target.transform.position - start).magnitude, 2);
    }

    [Fact]
    public void DefaultColourIsPickedFromTheTableAndUsedAtTheNextStart()
    {
        using var h = new Harness();
        // Opens the default-colour table and picks entry 24. The button icon takes that entry's
        // colour, the tool closes and the ini gets Color=24.
        h.Run("ui SettingsButton", "ui SelectColorButton", "ui 24");
        Near(new Color(250 / 255f, 200 / 255f, 10 / 255f), Icon("SelectColorButton"));
        Assert.False(Go("DefaultColorTool").activeSelf);
        Assert.Contains("Color=24", Ini(h));
        // After the restart the ini is read back, so the next dropped brick gets material 24
        // instead of the usual 21.
        Assert.True(h.Restart());
        h.Run("ui 3001", "click 1080 515");
        Assert.Equal("24", h.Creator.Blocks.Values.Single().MaterialId);
    }

    [Fact]
    public void ThemeRecoloursTheThemedBarsAndIsKeptInPlayerPrefs()
    {
        using var h = new Harness();
        // Choosing Dark recolours the themed ToolBar and stores the dropdown index 1 under the
        // PlayerPrefs key myTheme.
        h.Run("ui SettingsButton", "ui ThemeDropdown Dark");
        Near(new Color(0.2f, 0.2f, 0.22f), Get<Image>("ToolBar").color);
        Assert.Equal(1, PlayerPrefs.GetInt("myTheme"));
        // the copy SetThemeCopy: a colour entry recolours the image, a text colour the text, a material sets the sprite
        Get<Image>("ToolBar").color = Color.white;
        Get<Theme>("ToolBar").SetThemeCopy();
        Near(new Color(0.2f, 0.2f, 0.22f), Get<Image>("ToolBar").color);
        Theme text = Go("Information").AddComponent<Theme>();
        // The Theme added at run time to the status text gets two entries; the test checks the
        // effect of the second, a red text colour.
        text.UiDatas.AddRange(new[] { new UIdata(), new UIdata { ThemeType = ThemeType.TextColor, Color = Color.red } });
        text.SetThemeCopy();
        Near(Color.red, Get<Text>("Information").color);
        Sprite sprite = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero);
        // Replacing MenuBar's second entry needs its list to hold at least two entries already;
        // the Material entry puts its sprite on the bar's Image.
        Get<Theme>("MenuBar").UiDatas[1] = new UIdata { ThemeType = ThemeType.Material, Sprite = sprite };
        Get<Theme>("MenuBar").SetThemeCopy();
        Assert.Same(sprite, Get<Image>("MenuBar").sprite);
    }

    [Fact]
    public void BackgroundSlidersPreviewUntilSavedAndResetGoesBackToGrey()
    {
        using var h = new Harness();
        Color before = Camera.main.backgroundColor;
        // The RGB sliders only tint the preview icon; the camera background keeps its old colour
        // until the save button is pressed.
        h.Run("ui SettingsButton", "ui SliderR 0.2", "ui SliderG 0.4", "ui SliderB 0.6");
        Near(new Color(0.2f, 0.4f, 0.6f), Icon("BackgroundColor"));
        Assert.Equal(before, Camera.main.backgroundColor);
        h.Run("ui SaveBackgroundButton");
        Near(new Color(0.2f, 0.4f, 0.6f), Camera.main.backgroundColor);
        // Saved colours go to a [BackgroudColor] section as six hex digits with CRLF line ends:
        // 0.2, 0.4 and 0.6 × 255 give 51, 102 and 153, which are 33, 66 and 99 in hex.
        Assert.Contains("[BackgroudColor]\r\nColor=336699", Ini(h));
        // Reset gives Color.gray, and the sliders follow it back to 0.5 each.
        h.Run("ui ResetBackgroundButton");
        Assert.Equal(Color.gray, Camera.main.backgroundColor);
        Assert.Equal(0.5f, Get<Slider>("SliderR").value, 3);
    }

    [Fact]
    public void BackgroundPickerTakesTheColourUnderTheCircleClampedToThePanel()
    {
        using var h = new Harness();
        // hue 0.5 = cyan; the 256x256 panel is centred on the screen (960, 540): x = saturation, y = value
        h.Run("ui SettingsButton", "ui PickBackgroundButton", "ui HueSlider 0.5", "point ColorPanel down 1000 600", "ui ColorOKButton");
        // The panel spans 832 to 1088 across and 412 to 668 up. So the press at (1000, 600) lands
        // 1000 − 832 = 168 pixels from its left edge and 600 − 412 = 188 from its bottom.
        float s = 168 / 256f, v = 188 / 256f;
        // At hue 0.5 the HSV to RGB rule gives R = (1 − s) × v and G = B = v.
        Near(new Color((1 - s) * v, v, v), Camera.main.backgroundColor);
        // The ini must hold exactly the hex of the applied background, as BlockINI.ColorToHex
        // writes it.
        Assert.Contains("Color=" + BlockINI.ColorToHex(Camera.main.backgroundColor), Ini(h));
        // Dragging to (1500, 1000), past the panel's top-right corner, clamps the circle to s = 1
        // and v = 1, which is pure cyan.
        h.Run("ui PickBackgroundButton", "point ColorPanel drag 1500 1000", "ui ColorOKButton");
        Near(new Color(0, 1, 1), Camera.main.backgroundColor);
    }

    [Fact]
    public void EverySettingIsKeptInTheIniAndAppliedAtTheNextStart()
    {
        using var h = new Harness();
        // Changes every setting in one visit and saves the background so it reaches the ini too.
        // The test then checks both the applied effects and the panel controls after a restart.
        h.Run("ui SettingsButton", "ui SoundToggle off", "ui OutlineToggle off", "ui QualitySlider 1", "ui WheelSpeedSlider 20",
            "ui TranslationSpeedSlider 0.1", "ui ThemeDropdown Dark", "ui SliderR 0.2", "ui SliderG 0.4", "ui SliderB 0.6", "ui SaveBackgroundButton");
        Assert.True(h.Restart());
        Assert.False(SoundController.IsSound);
        Assert.False(Global.ShowOutline);
        // Quality 1 is read back as antialiasing on and side light off, matching the quality table
        // above.
        Assert.True(Camera.main.allowMSAA);
        Assert.False(h.Creator.SideLight.enabled);
        Assert.Equal((20f, 0.1f), (Global.MouseScrollWheelSpeed, Global.MouseTranslationSpeed));
        Near(new Color(0.2f, 0.4f, 0.6f), Camera.main.backgroundColor);
        Near(new Color(0.2f, 0.2f, 0.22f), Get<Image>("MenuBar").color);
        // Opening the panel again shows the controls restored from the ini: both toggles off,
        // quality 1, wheel speed 20 and theme index 1.
        h.Run("ui SettingsButton");
        Assert.False(Get<Toggle>("SoundToggle").isOn || Get<Toggle>("OutlineToggle").isOn);
        Assert.Equal((1f, 20f, 1), (Get<Slider>("QualitySlider").value, Get<Slider>("WheelSpeedSlider").value, Get<Dropdown>("ThemeDropdown").value));
        // Two decimal places allow for the round trip through two hex digits per channel.
        Assert.Equal(0.4f, Get<Slider>("SliderG").value, 2);
    }

    [Fact]
    public void BadOrMissingIniValuesKeepTheDefaults()
    {
        using var h = new Harness();
        Color bg = Camera.main.backgroundColor;
        // A hand-written ini holds a comment line, a WheelSpeed line padded by spaces, sound=yes,
        // Color=999 and a five-digit background colour.
        File.WriteAllText(Path.Combine(h.DataDir, "Assets", "setting.ini"),
            "; comment\r\n[setting]\r\n WheelSpeed = 30 \r\nsound=yes\r\nColor=999\r\n[BackgroudColor]\r\nColor=12345\r\n");
        Assert.True(h.Restart());
        // The padded line still sets 30. The other three values leave sound on, the colour at 21
        // and the background as it was.
        Assert.Equal(30f, Global.MouseScrollWheelSpeed);
        Assert.True(SoundController.IsSound);
        Assert.Equal("21", Global.CurrentColor);
        Assert.Equal(bg, Camera.main.backgroundColor);
    }

    [Fact]
    public void ToolButtonsAndHotkeysSwitchTheTool()
    {
        using var h = new Harness();
        h.Run("ui 3001", "click 1080 515");
        // Each pair is an input line and the state the editor must be in after it. The loop runs
        // them in order, so each check also shows the previous tool was left.
        foreach (var (line, state) in new[] { ("key D", "DeleteState"), ("key C", "CloneState"), ("key H", "HideState"), ("key B", "PaintState"),
            ("key I", "ColorState"), ("key R", "RotateState"), ("ui SelectionTool", "SelectState"), ("ui DeleteTool", "DeleteState") })
        {
            h.Run(line);
            Assert.Equal(state, InputScript.StateName(h.Creator));
        }
        // Ctrl+D and Shift+D don't act as the delete hotkey, so the select tool stays.
        h.Run("ui SelectionTool", "key D ctrl", "key D shift");
        Assert.Equal("SelectState", InputScript.StateName(h.Creator));
        // While HingeInput is the EventSystem's selected object, a plain D doesn't change the
        // tool.
        EventSystem.current.SetSelectedGameObject(Go("HingeInput"));
        h.Run("key D");
        Assert.Equal("SelectState", InputScript.StateName(h.Creator));
    }

    [Fact]
    public void TabsShowOneListAtATime()
    {
        using var h = new Harness();
        // At start the part list is shown and the template list hidden; each tab shows its own
        // list and hides the other.
        Assert.True(Go("PartsList").activeSelf && !Go("TemplateList").activeSelf);
        h.Run("ui TemplateTab on");
        Assert.True(!Go("PartsList").activeSelf && Go("TemplateList").activeSelf);
        h.Run("ui PartsTab on");
        Assert.True(Go("PartsList").activeSelf && !Go("TemplateList").activeSelf);
    }

    [Fact]
    public void TooltipShowsTheNameWhileThePointerIsOver()
    {
        using var h = new Harness();
        GameObject tips = Go("Tips");
        // Entering PaintTool shows the Tips box with that object's name as its text.
        h.Run("point PaintTool enter 500 700");
        Assert.Equal((true, "PaintTool"), (tips.activeSelf, tips.GetComponentInChildren<Text>().text));
        h.Run("mouse 520 700");
        // The box follows the mouse at its position relative to the screen centre (960, 540), 30
        // pixels lower: 520 − 960 = −440 and 700 − 540 − 30 = 130.
        Assert.Equal(new Vector2(520 - 960, 700 - 540 - 30), ((RectTransform)tips.transform).anchoredPosition);
        h.Run("point PaintTool exit");
        Assert.False(tips.activeSelf);
    }

    [Fact]
    public void TutorialStepsForwardAndBackAndEnds()
    {
        using var h = new Harness();
        // Starting from the template tab checks that the tutorial turns the parts tab back on for
        // its first step.
        h.Run("ui TemplateTab on", "ui TutorialButton");
        Assert.Equal("积木列表", Get<Text>("TitleText").text);
        Assert.True(Get<Toggle>("PartsTab").isOn);
        // The first step has no Prev, a Next, no Over and the Left arrow. The second and last step
        // shows Prev and Over with the Down arrow instead.
        Assert.True(!Go("PrevButton").activeSelf && Go("NextButton").activeSelf && !Go("OverButton").activeSelf && Go("Left").activeSelf);
        h.Run("ui NextButton");
        Assert.Equal("工具栏", Get<Text>("TitleText").text);
        Assert.True(Go("PrevButton").activeSelf && !Go("NextButton").activeSelf && Go("OverButton").activeSelf && Go("Down").activeSelf);
        h.Run("ui OverButton");
        Assert.False(Go("TutorialPanel").activeSelf || Go("TutorialTips").activeSelf);
        // Starting again begins at the first step, so one Next lands on the second title again.
        h.Run("ui TutorialButton", "ui NextButton");
        Assert.Equal("工具栏", Get<Text>("TitleText").text);
    }

    [Fact]
    public void PopTipShowsForTwoSeconds()
    {
        using var h = new Harness();
        // answer a.cad fills in the file dialog ahead of the save, and the save shows the pop
        // panel with its message.
        h.Run("answer a.cad", "ui SaveButton");
        GameObject panel = Go("PopPanel");
        Assert.True(panel.activeSelf);
        Assert.Equal("保存しました", Get<Text>("TipsText").text);
        // A second save at frame 60 restarts the timer. 100 frames later the panel is still up and
        // 130 frames after the save it is gone, which brackets two seconds at 60 frames a second.
        h.Run("frames 60", "ui SaveButton", "frames 100");
        Assert.True(panel.activeSelf);
        h.Run("frames 30");
        Assert.False(panel.activeSelf);
        // An empty message hides the panel at once, even right after a non-empty one.
        BlockUI.Instance.ShowPopTips("x");
        BlockUI.Instance.ShowPopTips("");
        Assert.False(panel.activeSelf);
    }

    /// <summary>
    /// Finds entries by TemplateBtn including inactive children, then keeps only active objects, so
    /// entries switched off after a delete drop out.
    /// </summary>
    static GameObject[] Entries() => Go("TemplateList").GetComponentsInChildren<TemplateBtn>(true).Select(t => t.gameObject).Where(g => g.activeSelf).ToArray();
    /// <summary>
    /// Template files are written to StreamingAssets/config inside the data folder.
    /// </summary>
    static string[] Files(Harness h) => Directory.GetFiles(Path.Combine(h.DataDir, "Assets", "StreamingAssets", "config"));

    [Fact]
    public void TemplateIsSavedListedPlacedPreviewedAndDeletedAfterConfirmation()
    {
        using var h = new Harness();
        // Two bricks are placed and both selected with Ctrl+A; the template save then writes one
        // file ending in .FileFormat.
        h.Run("ui 3001", "click 1080 515", "ui 3003", "click 1080 600", "key A ctrl", "ui SaveTemplateButton");
        Assert.EndsWith(".FileFormat", Files(h).Single());
        Assert.True(h.Restart());
        // The restart shows the list is built from the file on disk; two frames give the preview
        // time to render.
        h.Run("ui TemplateTab on", "frames 2");
        TemplateBtn entry = Entries().Single().GetComponent<TemplateBtn>();
        // The entry's render texture serves both as its icon and as the target of the BlockShow
        // camera, which shows the template's two blocks under BlockShowTarget.
        Assert.Same(entry.Rendertexture, entry.Icon.texture);
        Assert.Same(entry.Rendertexture, Get<Camera>("BlockShow").targetTexture);
        Assert.Equal(2, Go("BlockShowTarget").GetComponentsInChildren<BlockInstance>().Length);
        h.Run("point TempUI down right", "point TempUI up right");
        // the copy InitTemplateBtnCopy binds press and release as InitTemplateBtn does
        entry.GetComponent<EventTrigger>().triggers.Clear();
        entry.InitTemplateBtnCopy(Get<ScrollRect>("TemplateList"));
        // IsRotate is a private instance field of BlockShow, read by reflection; a right press
        // sets it and the release clears it.
        var rotating = typeof(BlockShow).GetField("IsRotate", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        h.Run("point TempUI down right");
        Assert.True((bool)rotating.GetValue(entry.Blockshow));
        h.Run("point TempUI up right");
        Assert.False((bool)rotating.GetValue(entry.Blockshow));
        // Clicking the entry and then the scene places the template, adding both its bricks to the
        // editor.
        h.Run("ui TempUI", "click 900 400");
        Assert.Equal(new[] { "3001", "3003" }, h.Creator.Blocks.Values.Select(b => b.Ref.ID).OrderBy(s => s));
        // msgbox cancel answers the confirmation before the delete button asks. With cancel the
        // file stays; with ok both the file and the list entry go.
        h.Run("msgbox cancel", "ui DeleteTemplateButton");
        Assert.Single(Files(h));
        h.Run("msgbox ok", "ui DeleteTemplateButton");
        Assert.Empty(Files(h));
        Assert.Empty(Entries());
    }

    [Fact]
    public void EachEntryDeletesItsOwnTemplate()
    {
        using var h = new Harness();
        // The second save comes after a second brick is added, so two templates are listed.
        h.Run("ui 3001", "click 1080 515", "ui SaveTemplateButton", "ui 3003", "click 1080 600", "ui SaveTemplateButton");
        GameObject[] entries = Entries();
        Assert.Equal(2, entries.Length);
        // The first entry's file name is kept to check that deleting through the second entry
        // removes only that entry's file.
        string keep = entries[0].GetComponent<TemplateBtn>().Date.XmlFileName;
        h.Run("msgbox ok");
        // The second entry's delete button is invoked directly, and one frame lets the list
        // update.
        entries[1].transform.Find("DeleteTemplateButton").GetComponent<Button>().onClick.Invoke();
        h.Run("frames 1");
        Assert.Equal(keep, Path.GetFileName(Files(h).Single()));
        // The entry left is the same object as before, not a rebuilt one.
        Assert.Equal(entries[0], Entries().Single());
        // the copy DelTemplateCopy asks too, and keeps the template on cancel
        h.Run("msgbox cancel");
        entries[0].GetComponent<TemplateBtn>().DelTemplateCopy();
        Assert.Single(Files(h));
        h.Run("msgbox ok");
        entries[0].GetComponent<TemplateBtn>().DelTemplateCopy();
        Assert.Empty(Files(h));
    }

    [Fact]
    public void TemplateCopiesRewriteTheFileAndReadAndListEveryTemplate()
    {
        using var h = new Harness();
        h.Run("ui 3001", "click 1080 515", "ui SaveTemplateButton");
        TemplateUI ui = Get<TemplateUI>("TemplateTab");
        // Writes the listed template's data back to its file, which GetTemplateXmlCopy then reads
        // as one template holding the single 3001 brick.
        ui.TemplateToXmlCopy(Entries().Single().GetComponent<TemplateBtn>().Date);
        Assert.Equal("3001", ui.GetTemplateXmlCopy().Single().Template.Blocks.Single().BlockId);
        // StartCopy is private and is run by reflection; listing again with one file on disk
        // leaves two active entries.
        typeof(TemplateUI).GetMethod("StartCopy", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(ui, null);
        Assert.Equal(2, Entries().Length);
    }

    [Fact]
    public void ColourPanelClearsEveryListBeforeBuilding()
    {
        using var h = new Harness();
        ColorTool tool = Get<ColorTool>("PaintColorTool");
        // A stray child under Matallic must be gone after Start runs again, leaving only the built
        // entry 131.
        new GameObject("Placeholder").transform.SetParent(tool.Matallic.transform);
        typeof(ColorTool).GetMethod("Start", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(tool, null);
        // Destroyed children leave the hierarchy only at the end of the frame, so one frame runs
        // before the names are read.
        h.Run("frames 1");
        Assert.Equal(new[] { "131" }, tool.Matallic.transform.Cast<Transform>().Select(t => t.name));
    }

    [Fact]
    public void TagIsEditedSavedAndShownInTheListAndStatusBar()
    {
        using var h = new Harness();
        // One frame lets the status bar show the placed brick's name and ID, while the tag button
        // shows its no-tag text.
        h.Run("ui 3001", "click 1080 515", "frames 1");
        Assert.Equal("积木名:Brick 2x4  积木ID:3001", Get<Text>("Information").text);
        Assert.Equal("标注:无标注", Go("TagEditorBtn").GetComponentInChildren<Text>().text);
        // Types the tag into the input field and saves it. The tag button shows the tag, and the
        // 3001 part-list entry shows the name followed by the tag in brackets.
        h.Run("ui TagEditorBtn", "ui TagInputField wheel base", "ui SaveTagButton");
        Assert.Equal("标注:wheel base", Go("TagEditorBtn").GetComponentInChildren<Text>().text);
        Assert.Equal("Brick 2x4 [wheel base]", Go("3001").GetComponentInChildren<Text>().text);
        // The tag is still on the list entry after a restart, so it is stored as well as shown.
        Assert.True(h.Restart());
        Assert.Equal("Brick 2x4 [wheel base]", Go("3001").GetComponentInChildren<Text>().text);
    }

    [Fact]
    public void ShowModeWithFreeCameraSkyboxAndScreenshotThenBackToBuildMode()
    {
        using var h = new Harness();
        // The build-mode viewport rect is kept to check that leaving show mode restores it.
        Rect build = Camera.main.rect;
        // Show mode opens its panel, hides the main canvas by alpha 0, switches to the Sky skybox
        // and widens the camera to the whole screen.
        h.Run("ui ViewModeToggle on");
        Assert.True(h.Creator.ShowMode && Go("ViewPanel").activeSelf);
        Assert.Equal((0f, CameraClearFlags.Skybox, "Sky"), (Get<CanvasGroup>("Canvas_Main").alpha, Camera.main.clearFlags, RenderSettings.skybox.name));
        Assert.Equal(new Rect(0, 0, 1, 1), Camera.main.rect);
        // Part picks and clicks add nothing while show mode is on.
        h.Run("ui 3001", "click 1080 515");
        Assert.Empty(h.Creator.Blocks);
        h.Run("ui SkyboxButton");
        Assert.Equal("Dusk", RenderSettings.skybox.name);
        // The camera toggle enables FreeCamera and disables ModelCamera, after which W moves the
        // camera.
        h.Run("ui CameraModeToggle on");
        Assert.True(Camera.main.GetComponent<FreeCamera>().enabled && !Camera.main.GetComponent<ModelCamera>().enabled);
        Vector3 at = Camera.main.transform.position;
        h.Run("key W");
        Assert.NotEqual(at, Camera.main.transform.position);
        // the screenshot button is on the show-mode panel, which the capture hides
        Assert.Same(Get<CanvasGroup>("ViewPanel"), Get<Button>("ScreenshotButton").GetComponentInParent<CanvasGroup>());
        // answer shot.png names the file, and three frames let the capture finish; the saved PNG
        // has the full 1920 × 1080 screen size.
        h.Run("answer shot.png", "ui ScreenshotButton", "frames 3");
        var shot = new Texture2D(2, 2);
        Assert.True(shot.LoadImage(File.ReadAllBytes(Path.Combine(h.DataDir, "shot.png"))));
        Assert.Equal((1920, 1080), (shot.width, shot.height));
        // The panel hidden during the capture is shown again at alpha 1, and it also stays at 1
        // when the dialog is cancelled.
        Assert.Equal(1f, Get<CanvasGroup>("ViewPanel").alpha);
        h.Run("answer cancel", "ui ScreenshotButton", "frames 3");
        Assert.Equal(1f, Get<CanvasGroup>("ViewPanel").alpha);
        BlocksView.Instance.CameraSwitchingCopy(false); // the switch's twin gives the view back to the model camera too
        Assert.True(Camera.main.GetComponent<ModelCamera>().enabled);
        // Leaving both modes restores the main canvas, the solid-colour clear and the saved
        // viewport rect.
        h.Run("ui CameraModeToggle off", "ui ViewModeToggle off");
        Assert.True(!h.Creator.ShowMode && !Go("ViewPanel").activeSelf && Camera.main.GetComponent<ModelCamera>().enabled);
        Assert.Equal((1f, CameraClearFlags.SolidColor, build), (Get<CanvasGroup>("Canvas_Main").alpha, Camera.main.clearFlags, Camera.main.rect));
    }
}
