// Scene 1, the editor: cameras, grid, Bind_Creator, the main UI (menu, toolbars, part list, panels) and the listeners its inspector holds.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ID = UIHotKey.HotKeyID;

public static partial class Scenes
{
    /// <summary>
    /// Builds the editor scene object by object. Order matters wherever a later step takes an
    /// earlier object, for example Settings must exist before the three colour panels. The names
    /// passed to Btn and Tog are the names a script line "ui NAME" refers to.
    /// </summary>
    static void Editor()
    {
        Camera cam = Cam("Main Camera");
        // 3D 物体的指针事件（铰链控制器的箭头，层 29）
        cam.gameObject.AddComponent<PhysicsRaycaster>().eventMask = 1 << 29;
        ModelCamera model = cam.gameObject.AddComponent<ModelCamera>();
        // FreeCamera is added but left disabled, so ModelCamera drives the view at start.
        cam.gameObject.AddComponent<FreeCamera>().enabled = false;
        Core();
        Go("TouchGestures").AddComponent<TouchGestures>();
        Go("WebLogin").AddComponent<WebLogin>();

        // 网格、地面圆圈、选中尺寸标注
        Grid grid = Go("Grid").AddComponent<Grid>();
        Field(grid, "modelCamera", model);
        grid.Circle = Go("Circle", grid.transform);
        grid.Circle.AddComponent<MeshFilter>();
        // The circle gets its own Standard-shader material instance, named "Circle".
        grid.Circle.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = "Circle" };
        BoundsGizmos gizmos = Go("BoundsGizmos", null, false).AddComponent<BoundsGizmos>();
        // Makes nine children: XArrow, XWire, XText through ZText. Text parts get a TextMesh and
        // the others a MeshRenderer, and each is handed to Field under its own name.
        foreach (string axis in new[] { "X", "Y", "Z" })
        {
            foreach (string part in new[] { "Arrow", "Wire", "Text" })
            {
                GameObject g = Go(axis + part, gizmos.transform);
                if (part == "Text")
                    g.AddComponent<TextMesh>();
                else
                    g.AddComponent<MeshRenderer>();
                Field(gizmos, axis + part, g);
            }
        }
        grid.BoundsGizmosObj = gizmos.gameObject;

        // 预览相机：层 31 的预览积木放在 Targer 处
        GameObject showGo = Go("BlockShow");
        showGo.AddComponent<Camera>().cullingMask = 1 << 31;
        BlockShow show = showGo.AddComponent<BlockShow>();
        show.Targer = Go("BlockShowTarget").transform;
        // The preview target sits 1000 units below the origin.
        show.Targer.position = new Vector3(0, -1000, 0);

        Canvas canvas = CanvasRoot("Canvas");
        // Canvas_Main, FloatPanel and ViewPanel each get a CanvasGroup, and all three groups are
        // given to BlocksView further down. Tips, pop-ups and the timer go on the separate
        // BasePage canvas.
        Transform main = Ui("Canvas_Main", canvas.transform).transform;
        CanvasGroup mainGroup = main.gameObject.AddComponent<CanvasGroup>();
        Transform floats = Ui("FloatPanel", canvas.transform).transform;
        CanvasGroup floatGroup = floats.gameObject.AddComponent<CanvasGroup>();
        GameObject viewPanel = Ui("ViewPanel", canvas.transform, false);
        CanvasGroup viewGroup = viewPanel.AddComponent<CanvasGroup>();
        Transform basePage = CanvasRoot("BasePage").transform;

        GameObject tips = Ui("Tips", basePage, false);
        tips.AddComponent<Tips>();
        // The tip text carries a Localize component.
        Label("Text", tips.transform, "").gameObject.AddComponent<I2.Loc.Localize>();
        PopTips pop = Ui<PopTips>("PopTips", basePage);
        pop.Panel = Ui("PopPanel", pop.transform, false);
        pop.TipsText = Label("TipsText", pop.Panel.transform, "");
        // WindowMessage receives the same PopTips instance that BlockUI gets.
        Field(Go("WindowMessage").AddComponent<WindowMessage>(), "popTips", pop);

        BlockUI ui = Ui<BlockUI>("BlockUI", main);
        ui.TipsObj = tips;
        ui.PopTips = pop;
        ui.ViewLeft = 240;
        ui.ViewTop = 80;
        ui.ViewBottom = 30;

        // 菜单
        GameObject menuBar = Ui("MenuBar", main);
        Themed(menuBar);
        Transform menu = menuBar.transform;
        // Each menu button runs the named Command method when it is clicked.
        Btn("NewButton", menu, Command.CmdFileNew);
        Btn("OpenButton", menu, Command.CmdLoadFile);
        Btn("SaveButton", menu, Command.CmdSaveFile);
        Btn("SaveAsButton", menu, Command.CmdSaveAsFile);
        Btn("ImportButton", menu, Command.ImportBlocksPopup);
        Btn("ExportBOMButton", menu, Command.CmdExportBOM);
        Btn("UndoButton", menu, Command.CmdUndo);
        Btn("RedoButton", menu, Command.CmdRedo);
        Btn("ResetCameraButton", menu, Command.CmdResetCamera);
        Btn("FocusButton", menu, Command.CmdFocusBlock);
        ui.ShowBlockBtn = Btn("ShowHiddenButton", menu, Command.CmdShowHideBlocks);
        Btn("BoundSizeButton", menu, grid.ShowSelectionBoundSize);
        // The button name comes from the key name without "Arrow", so LeftArrow gives
        // "RotateLeftButton". The foreach variable is fresh on each pass, so each lambda rotates
        // in its own direction.
        foreach (KeyCode k in new[] { KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.UpArrow, KeyCode.DownArrow })
            Btn("Rotate" + k.ToString().Replace("Arrow", "") + "Button", menu, () => Command.CmdRotateBlock(k));
        BlockINI ini = Go("BlockINI").AddComponent<BlockINI>();
        ini.RecentContent = Ui("RecentMenu", menu).transform;
        ini.RecentItem = Btn("RecentItem", ini.RecentContent).gameObject;
        // RecentItem stays inactive.
        ini.RecentItem.SetActive(false);

        // 工具栏：每个工具一个带热键的 Toggle
        GameObject toolBar = Ui("ToolBar", main);
        Themed(toolBar);
        Transform bar = toolBar.transform;
        ToggleGroup tools = toolBar.AddComponent<ToggleGroup>();
        UIHotKey select = Tool("SelectionTool", bar, tools, ID.SelectionTool, KeyCode.Tab);
        // Setting the state without notify means no listener runs while the scene is being built.
        select.GetComponent<Toggle>().SetIsOnWithoutNotify(true);
        SingleSelectionTool sst = select.gameObject.AddComponent<SingleSelectionTool>();
        sst.Icon = select.Icon;
        // The default listener added by Tool, which switches the toggle on, is removed, so Tab
        // runs SwitchingSelectionTool instead.
        select.HotKey.OnHotKey.RemoveAllListeners();
        select.HotKey.OnHotKey.AddListener(sst.SwitchingSelectionTool);
        Btn("SelectionMenuButton", bar, sst.ShowChildBtn);
        sst.ChildUI = Ui("SelectionMenu", bar);
        Transform modes = sst.ChildUI.transform;
        ToggleGroup modeGroup = sst.ChildUI.AddComponent<ToggleGroup>();
        var modeTools = new List<(ID, UnityAction)>
        {
            (ID.SingleSelectionTool, sst.ClickSingleSelectionTool),
            (ID.MultipleSelectionTool, sst.ClickMultipleSelectionTool),
            (ID.ConnectedSelectionTool, sst.ClickConnectedSelectionTool),
            (ID.ColorSelectionTool, sst.ClickColorSelectionTool),
            (ID.ShapeSelectionTool, sst.ClickShapeSelectionTool),
            (ID.ColorAndShapeSelectionTool, sst.ClickColorAndShapeSelectionTool),
        };
        // modeKey++ hands out keys in list order: Single→Alpha1, Multiple→Alpha2, up to
        // ColorAndShape→Alpha6. Reordering the list changes the keys.
        KeyCode modeKey = KeyCode.Alpha1;
        foreach (var (id, click) in modeTools)
        {
            UIHotKey h = Tool(id.ToString(), modes, modeGroup, id, modeKey++);
            h.ParentBtn = select.gameObject;
            h.OnClickEx.AddListener(click);
            // 默认框选（SelectMode.Normal）
            h.GetComponent<Toggle>().SetIsOnWithoutNotify(id == ID.MultipleSelectionTool);
        }
        UIHotKey invert = Btn("InvertSelection", modes, sst.ClickInvertSelectionTool).gameObject.AddComponent<UIHotKey>();
        invert.KeyID = ID.InvertSelection;
        // The invert entry gets a HotKey with no key assigned.
        invert.HotKey = new HotKey();
        Tool("CloneTool", bar, tools, ID.CloneTool, KeyCode.C).gameObject.AddComponent<CloneTool>();
        Tool("DeleteTool", bar, tools, ID.DeleteTool, KeyCode.D).gameObject.AddComponent<DeleteTool>();
        Tool("HideTool", bar, tools, ID.HideTool, KeyCode.H).gameObject.AddComponent<HideTool>();
        UIHotKey paint = Tool("PaintTool", bar, tools, ID.PaintTool, KeyCode.B);
        // The lambda reads Global.CurrentPaintColor when it is clicked, not when the scene is
        // built.
        paint.OnClickEx.AddListener(() => Command.CmdPaint(Global.CurrentPaintColor));
        PaintTool paintTool = paint.gameObject.AddComponent<PaintTool>();
        paintTool.Icon = Ui<Image>("ColorIcon", paint.transform);
        Tool("ColorPickerTool", bar, tools, ID.ColorPickerTool, KeyCode.I).OnClickEx.AddListener(Command.CmdPickColor);
        HingeTool hinge = Tool("HingeTool", bar, tools, ID.HingeTool, KeyCode.R).gameObject.AddComponent<HingeTool>();
        Field(hinge, "canvas", canvas);
        InputField angle = InputBox("HingeInput", floats);
        angle.tag = "InputUI";
        // The submitted string is ignored; InputAngle is called with no arguments.
        angle.onEndEdit.AddListener(s => hinge.InputAngle());
        hinge.InputUI = angle.gameObject;
        hinge.HingeControllerTemp = HingeControllerTemplate(angle.gameObject);

        // 颜色面板：1 新积木颜色，2 喷涂颜色，3 默认颜色（设置）
        Settings settings = Ui("SettingsPanel", floats, false).AddComponent<Settings>();
        ColorTool blockColors = Colors("BlockColorTool", floats, 1, tips, canvas, paintTool, settings);
        ColorTool paintColors = Colors("PaintColorTool", floats, 2, tips, canvas, paintTool, settings);
        ColorTool defaultColors = Colors("DefaultColorTool", floats, 3, tips, canvas, paintTool, settings);
        // The paint colours open from the toolbar; the default colours are also given to BlockINI
        // and to the settings panel.
        Btn("PaintColorButton", bar, paintColors.Show);
        ini.ColorTool = defaultColors;
        ini.Settings = settings;

        // 积木列表与模板（左侧，两个标签页）
        GameObject leftPanel = Ui("LeftPanel", main);
        Transform left = leftPanel.transform;
        ToggleGroup tabs = leftPanel.AddComponent<ToggleGroup>();
        ScrollRect parts = Scroll("PartsList", left);
        ScrollRect temps = Scroll("TemplateList", left);
        // The parts tab is created switched on and marked as the first tab; the template tab
        // starts off.
        Toggle partsTab = Tog("PartsTab", left, tabs, true);
        Tab(partsTab, parts.gameObject, true);
        Toggle tempTab = Tog("TemplateTab", left, tabs);
        Tab(tempTab, temps.gameObject, false);
        TemplateUI templates = tempTab.gameObject.AddComponent<TemplateUI>();
        templates.Blockshow = show;
        templates.TemplateScrollrect = temps;
        Button tempUI = Btn("TempUI", temps.content);
        // The template button is hidden; it also carries an EventTrigger and a TemplateBtn.
        tempUI.gameObject.SetActive(false);
        tempUI.gameObject.AddComponent<EventTrigger>();
        TemplateBtn tempBtn = tempUI.gameObject.AddComponent<TemplateBtn>();
        tempBtn.Blockshow = show;
        tempBtn.TemplateUI = templates;
        tempBtn.Icon = Ui<RawImage>("Icon", tempUI.transform);
        // 删除按钮：检视面板里的持久监听，实例化时指向副本自己的 TemplateBtn
        EngineLoop.AddPersistentListener(Btn("DeleteTemplateButton", tempUI.transform).onClick, tempBtn, nameof(TemplateBtn.DelTemplate));
        templates.TempUI = tempUI.gameObject;
        Btn("SaveTemplateButton", left, templates.NewTemplate);
        ui.BlockContent = parts.content;
        Button item = Btn("BlockItem", parts.content);
        Ui<Image>("Icon", item.transform);
        // BlockItem is a hidden template with an Icon child; BlockUI receives both it and the
        // list's content transform.
        item.gameObject.SetActive(false);
        ui.BlockItem = item.gameObject;
        Btn("BlockColorButton", left, blockColors.Show);

        // 状态栏与标注编辑
        ui.StatusBar = Ui<StatusBar>("StatusBar", main);
        ui.StatusBar.Information = Label("Information", ui.StatusBar.transform, "");
        ui.StatusBar.TagEditorBtn = Btn("TagEditorBtn", ui.StatusBar.transform);
        ui.TagEditor = Ui<TagEditor>("TagEditor", floats, false);
        Transform tag = ui.TagEditor.transform;
        Label("BlockName", tag);
        Label("BlockId", tag);
        ui.TagEditor.TagInpuField = InputBox("TagInputField", tag);
        // Save runs UpdateTag and the editor's Toggler; Close passes only the Toggler.
        Btn("SaveTagButton", tag, ui.TagEditor.UpdateTag, Toggler(tag.gameObject));
        Btn("CloseTagButton", tag, Toggler(tag.gameObject));

        // ColorPicker is called here and again for the render panel. That makes two ColorManager
        // objects under FloatPanel, each with its own ColorOKButton and ColorCancelButton, so "ui
        // ColorOKButton" reaches whichever is active first.
        SettingsPanel(settings, defaultColors, cam, ColorPicker(floats));
        Btn("SettingsButton", menu, Toggler(settings.gameObject));

        // 展示模式
        BlocksView view = Ui<BlocksView>("BlocksView", canvas.transform);
        view.BuildViewModeBtn = Tog("ViewModeToggle", bar);
        // The view-mode toggle sits on the toolbar and gets its own tip text.
        Tip(view.BuildViewModeBtn, "建造模式");
        view.CameraModeBtn = Tog("CameraModeToggle", viewPanel.transform);
        Btn("SkyboxButton", viewPanel.transform, view.ChangeSkyBox);
        view.Tips = tips;
        view.MainGroup = mainGroup;
        view.ViewGroup = viewGroup;
        view.FloatGroup = floatGroup;
        // Each list holds the objects that belong to one mode: toolbar, view panel and float
        // panel.
        view.BuildModeUI.Add(toolBar);
        view.ViewModeUI.Add(viewPanel);
        view.FloatUI.Add(floats.gameObject);
        // Two procedural skybox materials, named Sky and Dusk.
        view.SkyBoxs = new List<Material> { new Material(Shader.Find("Skybox/Procedural")) { name = "Sky" }, new Material(Shader.Find("Skybox/Procedural")) { name = "Dusk" } };
        view.UI = ui;
        view.GridScript = grid;
        Btn("ScreenshotButton", viewPanel.transform, view.ViewScreenshot);

        TutorialPanel(floats, menu, parts.transform, bar, partsTab.gameObject);
        RenderPanel(floats, menu, ColorPicker(floats), cam.transform);
        Guide(floats, menu, show, pop);

        // 比赛倒计时
        UITime time = Label("UITime", basePage, "").gameObject.AddComponent<UITime>();
        // The contest button runs both CmdEnterContestMode and the timer's StartTime.
        Btn("ContestButton", menu, Command.CmdEnterContestMode, time.StartTime);

        GameObject debug = Ui("DebugPanel", floats, false);
        DebugTool debugTool = debug.AddComponent<DebugTool>();
        debugTool.DebugText = Label("DebugText", debug.transform, "");
        // 测试场景的高度图：红色像素处各叠 4 块
        debugTool.Map = Resources.Load<Texture2D>("Texture/TestMap");
        // The test-scene button builds from the map loaded above.
        Btn("BuildTestSceneButton", debug.transform, debugTool.BuildTestScene);
        Btn("DebugButton", menu, Toggler(debug));
    }

    // 工具按钮：Toggle + UIHotKey（热键默认把按钮打开）+ 提示
    static UIHotKey Tool(string name, Transform parent, ToggleGroup group, ID id, KeyCode key)
    {
        // The cast to Image works only when Tog sets an Image as the toggle's target graphic; any
        // other graphic throws InvalidCastException.
        Toggle t = Tog(name, parent, group);
        UIHotKey h = t.gameObject.AddComponent<UIHotKey>();
        h.KeyID = id;
        h.Icon = (Image)t.targetGraphic;
        h.HotKey = new HotKey { Key = key, Type = EventType.KeyDown };
        // On KeyDown the listener switches the toggle on; in its ToggleGroup this switches the
        // other tools off.
        h.HotKey.OnHotKey.AddListener(() => t.isOn = true);
        Tip(t, name);
        return h;
    }

    static void Tab(Toggle t, GameObject child, bool first)
    {
        TabControl tab = t.gameObject.AddComponent<TabControl>();
        tab.ChildUI = child;
        // The tab hides its child UI and is told whether it is the first tab.
        tab.IsHide = true;
        tab.FirstTab = first;
    }

    static void Themed(GameObject g)
    {
        g.AddComponent<Image>();
        Theme theme = g.AddComponent<Theme>();
        theme.UiDatas.Add(new UIdata { UI = "Light", Color = new Color(0.92f, 0.92f, 0.92f) });
        // The colour entries are keyed "Light" and "Dark", the same words as the options of
        // ThemeDropdown in SettingsPanel.
        theme.UiDatas.Add(new UIdata { UI = "Dark", Color = new Color(0.2f, 0.2f, 0.22f) });
    }

    // 色板：按颜色表生成按钮，模板 Temp 是未激活的子物体
    static ColorTool Colors(string name, Transform parent, int type, GameObject tips, Canvas canvas, PaintTool paint, Settings settings)
    {
        ColorTool ct = Ui<ColorTool>(name, parent);
        // The swatches come from the ColorTable text asset; Type is 1, 2 or 3 as listed in Editor.
        ct.Csv = Resources.Load<TextAsset>("ColorTable");
        ct.Type = type;
        ct.Tips = tips;
        ct.Canvas = canvas.transform as RectTransform;
        ct.PaintTool = paint;
        ct.Settings = settings;
        ct.Solid = Ui("Solid", ct.transform);
        ct.Transparent = Ui("Transparent", ct.transform);
        ct.Matallic = Ui("Metallic", ct.transform);
        // The swatch template toggle belongs to the "Swatches" group and is then hidden, as
        // ColorTool's Temp.
        Toggle temp = Tog("ColorTemp", ct.transform, Group("Swatches", ct.transform, true));
        ColorBtn btn = temp.gameObject.AddComponent<ColorBtn>();
        btn.Icon = Ui<Image>("Icon", temp.transform);
        temp.gameObject.AddComponent<ShowTips>();
        temp.gameObject.SetActive(false);
        ct.Temp = temp.gameObject;
        return ct;
    }

    static void SettingsPanel(Settings settings, ColorTool colors, Camera cam, ColorManager picker)
    {
        Transform sp = settings.transform;
        settings.SoundBtn = Tog("SoundToggle", sp, null, true);
        settings.OutlineBtn = Tog("OutlineToggle", sp, null, true);
        // The quality slider runs from 0 to 2 and starts at 2; the speed sliders start from the
        // current Global values.
        settings.GraphicsSettings = Sld("QualitySlider", sp, 0, 2, 2, true);
        settings.MouseScrollWheelSpeed = Sld("WheelSpeedSlider", sp, 1, 50, Global.MouseScrollWheelSpeed);
        settings.MouseTranslationSpeed = Sld("TranslationSpeedSlider", sp, 0.005f, 0.2f, Global.MouseTranslationSpeed);
        settings.WheelSpeedValue = Label("WheelSpeedValue", sp, "");
        settings.TranslationSpeedValue = Label("TranslationSpeedValue", sp, "");
        settings.ThemeDropdown = Drop("ThemeDropdown", sp, "Light", "Dark");
        settings.ColorTable = colors.gameObject;
        Button select = Btn("SelectColorButton", sp, settings.ClickSelectColor);
        settings.SelectColorBtn = select.gameObject.AddComponent<SelectColorTool>();
        settings.SelectColorBtn.Icon = Ui<Image>("Icon", select.transform);
        SetColorUI bg = Ui<SetColorUI>("BackgroundColor", sp);
        // The three background sliders start from the camera's current background colour.
        Color c = cam.backgroundColor;
        bg.SliderR = Sld("SliderR", bg.transform, 0, 1, c.r);
        bg.SliderG = Sld("SliderG", bg.transform, 0, 1, c.g);
        bg.SliderB = Sld("SliderB", bg.transform, 0, 1, c.b);
        bg.SaveBtn = Btn("SaveBackgroundButton", bg.transform);
        bg.Icon = Ui<Image>("Icon", bg.transform);
        Field(bg, "colorManager", picker);
        Btn("ResetBackgroundButton", bg.transform, bg.InitialColorBtn);
        // Reset calls InitialColorBtn, and Pick opens the picker passed in through Field.
        Btn("PickBackgroundButton", bg.transform, bg.ShowColorManager);
        settings.SetColorUI = bg;
        Btn("CloseSettingsButton", sp, Toggler(settings.gameObject));
    }

    // 取色器（HSV）：色相条、饱和度/明度面板与圆圈
    static ColorManager ColorPicker(Transform parent)
    {
        ColorManager cm = Ui<ColorManager>("ColorManager", parent, false);
        ColorRGB rgb = Ui<RawImage>("ColorRGB", cm.transform).gameObject.AddComponent<ColorRGB>();
        ColorPanel panel = Ui<RawImage>("ColorPanel", cm.transform).gameObject.AddComponent<ColorPanel>();
        Image circleImage = Ui<Image>("ColorCircle", panel.transform);
        // The circle ignores raycasts, so clicks fall through to the panel beneath it.
        circleImage.raycastTarget = false;
        RectTransform circleRect = circleImage.transform as RectTransform;
        // Both anchors sit at the panel's lower-left corner, so the circle's position is measured
        // from that corner.
        circleRect.anchorMin = circleRect.anchorMax = Vector2.zero;
        panel.Circle = circleImage.gameObject.AddComponent<ColorCircle>();
        (panel.transform as RectTransform).sizeDelta = new Vector2(panel.Width, panel.Height);
        // The panel's size was just set from its own Width and Height before it is handed over.
        Field(cm, "colorRGB", rgb);
        Field(cm, "colorPanel", panel);
        Field(cm, "colorCircle", panel.Circle);
        cm.SliderCRGB = Sld("HueSlider", cm.transform, 0, 1, 0);
        cm.ColorShow = Ui<Image>("ColorShow", cm.transform);
        // OK submits the colour and closes the picker through its Toggler; Cancel only toggles.
        Btn("ColorOKButton", cm.transform, cm.SubmitColor, Toggler(cm.gameObject));
        Btn("ColorCancelButton", cm.transform, Toggler(cm.gameObject));
        return cm;
    }

    // 铰链控制器模板：轴、指针、两个转盘（层 29）、箭头
    static GameObject HingeControllerTemplate(GameObject input)
    {
        GameObject root = Go("HingeController", null, false);
        HingeController hc = root.AddComponent<HingeController>();
        hc.InputUI = input;
        hc.Axis = Go("Axis", root.transform);
        hc.Pointer = Go("Pointer", root.transform);
        hc.CompassHead = Handle("CompassHead", root.transform);
        // 转盘背面：随正面显示隐藏，翻转后从下方看时拖动方向相反
        hc.CompassTail = Handle("CompassTail", hc.CompassHead.transform);
        // The tail is turned 180° about X, so it faces the opposite way to the head it hangs
        // under.
        hc.CompassTail.transform.localRotation = Quaternion.Euler(180, 0, 0);
        foreach (string m in new[] { "Blue", "Red", "Yellow", "Green", "Orange" })
            Field(hc, m, new Material(Shader.Find("Unlit/Color")) { name = m });
        hc.Arrow = Go("ArrowRoot", root.transform).AddComponent<HingeControllerArrow>();
        hc.Arrow.Arrow = Go("Arrow", hc.Arrow.transform);
        hc.Arrow.Arrow.AddComponent<MeshRenderer>();
        hc.Arrow.Arrow2 = Go("Arrow2", hc.Arrow.Arrow.transform);
        hc.Arrow.Arrow2.AddComponent<MeshRenderer>();
        hc.Arrow.Arrow.transform.localPosition = new Vector3(1.2f, 0, 0);
        // Arrow2 is a child of Arrow, so its offset is relative to Arrow: with no rotation or
        // scale on Arrow it lands at 1.2 - 2.4 = -1.2, mirroring Arrow about ArrowRoot.
        hc.Arrow.Arrow2.transform.localPosition = new Vector3(-2.4f, 0, 0);
        // 两个箭头：层 29 的碰撞体与 EventTrigger（检视面板里的持久监听）：进入/离开高亮，按下变成转盘并开始拖动
        foreach (GameObject a in new[] { hc.Arrow.Arrow, hc.Arrow.Arrow2 })
        {
            a.layer = 29;
            a.tag = "RotateHandle";
            // A flat 0.8 × 0.2 × 0.8 box is the hit area the layer-29 raycaster finds.
            a.AddComponent<BoxCollider>().size = new Vector3(0.8f, 0.2f, 0.8f);
            EventTrigger trigger = a.AddComponent<EventTrigger>();
            Trigger(trigger, EventTriggerType.PointerEnter, hc.Arrow, nameof(HingeControllerArrow.MouseEnter), a);
            Trigger(trigger, EventTriggerType.PointerExit, hc.Arrow, nameof(HingeControllerArrow.MouseExit), a);
            // Enter and exit pass the arrow object itself, while pointer down passes the
            // HingeControllerArrow component.
            Trigger(trigger, EventTriggerType.PointerDown, hc, nameof(HingeController.ArrowToCompass), hc.Arrow);
        }
        hc.Arrow.CompassHead = hc.CompassHead;
        hc.Arrow.CompassTail = hc.CompassTail;
        hc.Arrow.DefaultMaterial = hc.Blue;
        hc.Arrow.SelectedMaterial = hc.Yellow;
        return root;
    }

    static GameObject Handle(string name, Transform parent)
    {
        GameObject g = Go(name, parent);
        g.layer = 29;
        g.tag = "RotateHandle";
        // The 4 × 0.1 × 4 box centred 0.05 up spans local y from 0 to 0.1, a thin pad on top of
        // the handle's plane.
        BoxCollider box = g.AddComponent<BoxCollider>();
        box.center = new Vector3(0, 0.05f, 0);
        box.size = new Vector3(4, 0.1f, 4);
        g.AddComponent<DragRotate>();
        return g;
    }

    static void Trigger(EventTrigger trigger, EventTriggerType id, UnityEngine.Object target, string method, UnityEngine.Object argument)
    {
        // One new entry per event type; the listener is stored persistently together with its
        // argument.
        var entry = new EventTrigger.Entry { eventID = id };
        EngineLoop.AddPersistentListener(entry.callback, target, method, argument);
        trigger.triggers.Add(entry);
    }

    static void TutorialPanel(Transform parent, Transform menu, Transform parts, Transform bar, GameObject partsTab)
    {
        GameObject panel = Ui("TutorialPanel", parent, false);
        // The panel starts inactive; its Over button ends the tutorial and toggles the panel off.
        Tutorial tut = panel.AddComponent<Tutorial>();
        Transform tp = panel.transform;
        tut.TitleText = Label("TitleText", tp, "");
        tut.ExplanatoryText = Label("ExplanatoryText", tp, "");
        tut.Illustration = Ui<Image>("Illustration", tp);
        tut.PrevBtn = Btn("PrevButton", tp, tut.PrevStep);
        tut.NextBtn = Btn("NextButton", tp, tut.NextStep);
        tut.OverBtn = Btn("OverButton", tp, tut.EndTutorial, Toggler(panel));
        tut.TutorialTipsObj = Ui<TutorialTips>("TutorialTips", parent, false);
        Transform tt = tut.TutorialTipsObj.transform;
        tut.TutorialTipsObj.TopObj = Ui("Top", tt);
        tut.TutorialTipsObj.DownObj = Ui("Down", tt);
        tut.TutorialTipsObj.LeftObj = Ui("Left", tt);
        tut.TutorialTipsObj.RightObj = Ui("Right", tt);
        tut.TutorialSteps = new List<Tutorial.TutorialStep>
        {
            TutorialStep("积木列表", "点击列表中的积木，再在场景中点击放下", parts, 2),
            TutorialStep("工具栏", "选择、复制、删除、隐藏、喷涂、铰链旋转", bar, 1),
        };
        // The first step's Start event shows the block list, passing the parts tab.
        tut.TutorialSteps[0].Start.AddListener(() => tut.ShowBlockList(partsTab));
        Btn("TutorialButton", menu, tut.StartTutorial);
    }

    // TutorialStep 只有私有构造函数（由序列化创建）
    static Tutorial.TutorialStep TutorialStep(string title, string text, Transform target, int arrow)
    {
        // The true argument lets Activator use the non-public constructor.
        var step = (Tutorial.TutorialStep)Activator.CreateInstance(typeof(Tutorial.TutorialStep), true);
        step.TitleText = title;
        step.ExplanatoryText = text;
        step.TipPointTarget = target as RectTransform;
        step.ArrowDirection = arrow;
        return step;
    }

    // 渲染面板（RenderImageUI 按名字找子 Toggle）与 SendData
    static void RenderPanel(Transform parent, Transform menu, ColorManager picker, Transform view)
    {
        GameObject panel = Ui("RenderPanel", parent, false);
        RenderImageUI r = panel.AddComponent<RenderImageUI>();
        Transform rp = panel.transform;
        // renders what the user looks at: a child of the main camera, at its pose
        r.RenderImageCamera = Go("RenderImageCamera", view, false);
        r.RenderImageCamera.AddComponent<Camera>();
        r.RenderView = Ui<RawImage>("RenderView", rp);
        r.LightDropdown = Drop("LightDropdown", rp);
        r.SizeDropdown = Drop("SizeDropdown", rp);
        r.ColorShow = Ui<Image>("ColorShow", rp);
        Field(r, "colorManager", picker);
        foreach (string set in new[] { "TransparentToggle", "HQModelYesToggle HQModelNoToggle", "LogoYesToggle LogoNoToggle",
            "ShawdowLowToggle ShawdowMedToggle ShawdowHighToggle", "TraceLowToggle TraceMedToggle TraceHighToggle TraceXtrmToggle",
            "HorizontalToggle VerticalToggle" })
        {
            string[] names = set.Split(' ');
            // A set with one name gets no group and its toggle starts off. A set with several
            // names gets a group named after its first toggle, and that toggle starts on:
            // "HQModelYesToggle HQModelNoToggle" gives the group "HQModelYesToggleGroup" with Yes
            // on.
            ToggleGroup g = names.Length > 1 ? Group(names[0] + "Group", rp) : null;
            for (int i = 0; i < names.Length; i++)
                Tog(names[i], rp, g, i == 0 && g != null);
        }
        Btn("RenderButton", rp, r.RenderImageBtn);
        Btn("RenderColorButton", rp, r.ShowColorManager);
        Btn("CloseRenderButton", rp, Toggler(panel));
        // The panel opens from the menu and closes with its own button, both through the same
        // Toggler.
        Btn("RenderPanelButton", menu, Toggler(panel));
        // SendData gets the panel's DownloadPic image, plus a light point and a reflection object
        // created at the scene root.
        SendData send = Go("SendData").AddComponent<SendData>();
        send.downloadpic = Ui<RawImage>("DownloadPic", rp);
        send.LightPoint = Go("LightPoint").transform;
        send.Reflection = Go("Reflection", null, false).transform;
    }
}
