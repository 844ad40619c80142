/*
 * Runs the build-guide editor. Entering the mode splits the model's blocks into steps by height
 * and loads the saved pages; leaving it saves the pages and shows the whole block set again. Step
 * icons and page images are queued and then rendered one per frame by a single coroutine. That
 * coroutine empties refreshIcons before refreshElements and points the shared Blockshow camera at
 * each target texture. New page elements always go to Pages[CurrentPage], so AddPage or ShowPage
 * must set the current page first. Guide lines and frames link a start point to an end point by id
 * and are linked again by those ids after loading.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Newtonsoft.Json;
using TelnoTix;

//搭建说明编辑器: 步骤和说明书页面
public class GuideUI : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; guide graphics reach the editor through it to delete their points.
    /// </summary>
    public static GuideUI Instance;

    public GameObject Panel;

    //步骤
    public StepUI StepPrefab;
    public Transform StepRoot;
    public BlockShow Blockshow;
    /// <summary>
    /// True only between the end of CreateSteps and the next ClearSteps.
    /// </summary>
    public bool Finished;
    public List<GuideStep> Steps = new List<GuideStep>();
    /// <summary>
    /// Every step's parts keyed by instance id, across all steps; Dictionary.Add throws if the same
    /// id is added twice.
    /// </summary>
    public Dictionary<int, StepPart> Parts = new Dictionary<int, StepPart>();

    //页面 (编辑页是 PDF 页 1240x1754 的一半)
    public RectTransform PageRoot;
    public Font TextFont;
    public InputField TextInput;
    public InputField PageInputField;
    public PdfDocument Pdf;
    public List<PageUI> Pages = new List<PageUI>();
    /// <summary>
    /// Zero-based index into Pages; the page field shows it plus one.
    /// </summary>
    public int CurrentPage;

    //页面元素编辑
    public Button DelElementBtn;
    public InputField PixelInputField;
    public Button RefreshPixelBtn;
    public Button TurnLeftBtn;
    public Button TurnUpwardsBtn;

    /// <summary>
    /// Tiles are kept in creation order, not step order, so lookups go by Step or StepID.
    /// </summary>
    List<StepUI> tiles = new List<StepUI>();
    /// <summary>
    /// Step ids still waiting for an icon render; AddRefreshIcon keeps out duplicates.
    /// </summary>
    List<string> refreshIcons = new List<string>();
    /// <summary>
    /// Page images still waiting for a render; RefreshPageElementUI keeps out duplicates.
    /// </summary>
    List<PageElementUI> refreshElements = new List<PageElementUI>();
    /// <summary>
    /// Keeps more than one RenderQueue coroutine from running at once.
    /// </summary>
    bool rendering;
    GuideStep currentStep;

    public GuideStep CurrentStep
    {
        get { return currentStep; }
        set
        {
            currentStep = value;
            //同时只选中一个步骤
            foreach (StepUI tile in tiles)
            {
                if (tile.Step != value)
                    tile.GetComponent<Toggle>().isOn = false;
            }
        }
    }

    void Awake()
    {
        Instance = this;
    }

    #region 模式
    public void EnterGuideMode()
    {
        Global.GuideMode = true;
        Command.CmdSelect(SelectMode.Single);
        Panel.SetActive(true);
        // Steps are built before the pages load, and SavePages runs on exit before ClearSteps.
        CreateSteps();
        LoadPages();
    }

    public void ExitGuideMode()
    {
        SavePages();
        ClearSteps();
        Panel.SetActive(false);
        Global.GuideMode = false;
        // Shows every block id in the model again.
        Command.CmdShowBlockSet(Creator.Instance.Blocks.Keys.ToList());
        Command.CmdSelect(SelectMode.Single);
    }
    #endregion

    #region 步骤
    //自动分步: 按积木包围盒底面高度 (以板高 0.32 取整) 分层, 从下往上每层一步
    void CreateSteps()
    {
        ClearSteps();
        // Example: bottoms at y 0.0 and 0.1 give 0 and 0.3125, which both round to layer 0, and y
        // 0.3 gives 0.9375, which rounds to layer 1. Groups are sorted by key, so the lowest layer
        // becomes step 0. An empty model gives no steps.
        foreach (var layer in Creator.Instance.Blocks.Values.GroupBy(b => Mathf.RoundToInt(b.AABB.min.y / 0.32f)).OrderBy(g => g.Key))
        {
            // Appends the step at the end and queues its icon.
            GuideStep step = NewStep(Steps.Count).Step;
            foreach (BlockInstance block in layer)
            {
                StepPart part = new StepPart();
                part.Init(block);
                part.StepID = step.StepID;
                step.Parts.Add(part.InstanceId, part);
                Parts.Add(part.InstanceId, part);
            }
        }
        Finished = true;
        // Starts rendering the icons queued by each NewStep call.
        StartRenderStepImg();
    }

    /// <summary>
    /// Inserts the step at index and renumbers every Index. The new tile lands last under StepRoot,
    /// so callers that insert mid-list must fix its sibling order and start rendering themselves.
    /// </summary>
    StepUI NewStep(int index)
    {
        GuideStep step = new GuideStep();
        step.Init();
        Steps.Insert(index, step);
        for (int i = 0; i < Steps.Count; i++)
        {
            Steps[i].Index = i;
        }
        StepUI tile = Instantiate(StepPrefab, StepRoot);
        tile.gameObject.SetActive(true);
        tile.Blockshow = Blockshow;
        tile.InitStep(step);
        tile.AddPartsBtn.GetComponent<Button>().onClick.AddListener(tile.AddSelectedParts);
        tile.DelStepBtn.GetComponent<Button>().onClick.AddListener(tile.RemoveStep);
        tile.InsertStepBtn.GetComponent<Button>().onClick.AddListener(tile.InsertStep);
        //右键重新渲染这一步的图
        var trigger = tile.GetComponent<EventTrigger>();
        var onPointDown = new EventTrigger.Entry() { eventID = EventTriggerType.PointerDown };
        onPointDown.callback.AddListener((data) => { tile.OnPointerDownDelegate((PointerEventData)data); });
        var onPointUp = new EventTrigger.Entry() { eventID = EventTriggerType.PointerUp };
        onPointUp.callback.AddListener((data) => { tile.OnPointerUpDelegate((PointerEventData)data); });
        trigger.triggers.Add(onPointDown);
        trigger.triggers.Add(onPointUp);
        tiles.Add(tile);
        AddRefreshIcon(step.StepID);
        return tile;
    }

    void ClearSteps()
    {
        foreach (StepUI tile in tiles)
        {
            Destroy(tile.gameObject);
        }
        tiles.Clear();
        Steps.Clear();
        Parts.Clear();
        refreshIcons.Clear();
        // Assigned directly, bypassing the setter, because the tiles are already gone.
        currentStep = null;
        Finished = false;
    }

    public void AddRefreshIcon(string stepID)
    {
        if (!refreshIcons.Contains(stepID))
            refreshIcons.Add(stepID);
    }

    //逐帧渲染排队的步骤图标和页面图片
    public void StartRenderStepImg()
    {
        // When a loop is already running, new queue entries are picked up by its while check.
        if (!rendering)
            StartCoroutine(RenderQueue());
    }

    IEnumerator RenderQueue()
    {
        rendering = true;
        // Entries queued while the loop yields are handled in the same run.
        while (refreshIcons.Count + refreshElements.Count > 0)
        {
            if (refreshIcons.Count > 0)
            {
                // A tile removed after its id was queued is not found, so that id is just dropped.
                StepUI tile = tiles.Find(t => t.Step.StepID == refreshIcons[0]);
                refreshIcons.RemoveAt(0);
                if (tile != null)
                    tile.RendeStepImg();
            }
            else
            {
                RenderElement(refreshElements[0]);
                refreshElements.RemoveAt(0);
            }
            // Waiting for the end of the frame lets the camera draw into the texture set this
            // pass. Clearing targetTexture afterwards keeps later frames from drawing over the
            // finished image.
            yield return new WaitForEndOfFrame();
            Blockshow.GetComponent<Camera>().targetTexture = null;
        }
        rendering = false;
    }

    //删除步骤: 零件并入前一步 (第一步则并入下一步)
    public void RemoveStep(StepUI tile)
    {
        int index = Steps.IndexOf(tile.Step);
        if (index < 0 || Steps.Count < 2)
            return;
        GuideStep to = Steps[index == 0 ? 1 : index - 1];
        foreach (StepPart part in tile.Step.Parts.Values)
        {
            part.StepID = to.StepID;
            to.Parts.Add(part.InstanceId, part);
        }
        Steps.RemoveAt(index);
        for (int i = 0; i < Steps.Count; i++)
        {
            Steps[i].Index = i;
        }
        tiles.Remove(tile);
        Destroy(tile.gameObject);
        // Cleared directly without the setter, since the removed tile can no longer be unchecked.
        if (currentStep == tile.Step)
            currentStep = null;
        AddRefreshIcon(to.StepID);
        StartRenderStepImg();
    }

    //在该步骤后插入一个空步骤
    public void InsertStep(StepUI tile)
    {
        // If the step is not in Steps, IndexOf gives -1 and the new step goes to index 0. The tile
        // is moved next to its source because NewStep put it last.
        StepUI newTile = NewStep(Steps.IndexOf(tile.Step) + 1);
        newTile.transform.SetSiblingIndex(tile.transform.GetSiblingIndex() + 1);
        StartRenderStepImg();
    }
    #endregion

    #region 页面
    public void AddPage()
    {
        // The first page goes to 0; later pages go right after the current one. With 3 pages and
        // current 1, the new page takes index 2 and the old page 2 moves to 3.
        int index = Pages.Count == 0 ? 0 : CurrentPage + 1;
        Pages.Insert(index, new PageUI());
        ShowPage(index);
    }

    void ShowPage(int index)
    {
        if (Pages.Count == 0)
            return;
        // Hides the previous page only while its index is still inside the list.
        if (CurrentPage < Pages.Count)
            Pages[CurrentPage].Hide();
        // Out-of-range requests are clamped: with 5 pages, entering "9" gives 8, which is clamped
        // to 4.
        CurrentPage = Mathf.Clamp(index, 0, Pages.Count - 1);
        Pages[CurrentPage].Show();
        PageInputField.text = (CurrentPage + 1).ToString();
        // Switching pages disables the delete, turn and pixel controls and drops their listeners,
        // so no handler set before the switch stays attached.
        CheckBoxUI.Instance.HideLine();
        DisabledDelElementBtn();
        DisabledTurnBtn();
        DisabledPixelInput();
    }

    //页码从 1 开始
    public void HandleInputPageIndex(string page)
    {
        int n;
        // Text that is not a number is ignored.
        if (int.TryParse(page, out n))
            ShowPage(n - 1);
    }

    //导出 PDF 时先把当前页画到 PDF 页上再翻页
    public void NextPage()
    {
        // On the last page the clamp in ShowPage keeps the editor there.
        if (Pdf != null && Pdf.Exporting)
            Pdf.DrawPage(Pages[CurrentPage]);
        ShowPage(CurrentPage + 1);
    }

    //说明书页面文件: 文档旁的 <文档名>.guide.json, 未保存的文档用 dataPath/Guide.json
    public static string PagesPath(string document)
    {
        // Path.ChangeExtension replaces the last extension, so "models/car.x" becomes
        // "models/car.guide.json".
        return string.IsNullOrEmpty(document) ? Application.dataPath + "/Guide.json" : Path.ChangeExtension(document, ".guide.json");
    }

    public void SavePages()
    {
        List<Page> pages = new List<Page>();
        for (int i = 0; i < Pages.Count; i++)
        {
            // Each page's Index is its list position at save time.
            pages.Add(new Page { Index = i, Elements = Pages[i].ToPageElements(i) });
        }
        File.WriteAllText(PagesPath(Global.SaveFilePath), JsonConvert.SerializeObject(pages, Formatting.Indented));
    }

    public void LoadPages()
    {
        ClearPages();
        string path = PagesPath(Global.SaveFilePath);
        // LoadElement casts by Type to TextBox, BlockImage and the other element types, so the
        // converter must build those subclasses.
        List<Page> pages = File.Exists(path) ? JsonConvert.DeserializeObject<List<Page>>(File.ReadAllText(path), new PageElementConverter()) : new List<Page>();
        // A missing file or an empty list still gives the editor one blank page.
        if (pages.Count == 0)
            pages.Add(new Page());
        foreach (Page page in pages)
        {
            // Each AddPage inserts after the page just loaded and makes the new page current.
            // Pages therefore keep their file order, and each page's elements land on it.
            AddPage();
            foreach (PageElement pe in page.Elements)
            {
                LoadElement(pe);
            }
            //按终点 id 重新连起指引线和指引框
            List<PageElementUI> elements = Pages[CurrentPage].elements;
            foreach (PageElementUI a in elements.ToList())
            {
                // The partner is whatever element carries this point's stored end id or
                // bottom-right id; points without a match are left unlinked.
                PageElementUI b = elements.Find(e => e.ID == a.ArrowEndID || e.ID == a.RectBottomRightID);
                if (b == null)
                    continue;
                // Any matched point that is not an arrow start is linked as a frame corner.
                if (a.ElementType == PageElementType.ArrowStart)
                    Link<GuideLine>(a, b);
                else
                    Link<GuideFrame>(a, b);
            }
        }
        ShowPage(0);
    }

    void ClearPages()
    {
        CheckBoxUI.Instance.HideLine();
        foreach (PageUI page in Pages)
        {
            foreach (PageElementUI e in page.elements)
            {
                // Control points carry LinePointControl, so their guide graphic is destroyed with
                // them.
                LinePointControl lpc = e.GetComponent<LinePointControl>();
                if (lpc != null)
                    Destroy(lpc.Graphics.gameObject);
                Destroy(e.gameObject);
            }
        }
        Pages.Clear();
        // Pending renders are dropped because their elements are being destroyed.
        refreshElements.Clear();
        CurrentPage = 0;
    }

    void LoadElement(PageElement pe)
    {
        // Saved coordinates are local to PageRoot.
        Vector2 pos = new Vector2(pe.X, pe.Y);
        PageElementUI e;
        switch (pe.Type)
        {
            case PageElementType.TextBox:
                TextBox tb = (TextBox)pe;
                NewText(tb.Text, tb.FontSize, pos, pe.ID);
                break;
            case PageElementType.BlockImage:
                BlockImage bi = (BlockImage)pe;
                e = NewElement<RawImage>(pe.Type, pos, pe.ID);
                e.BlockId = bi.BlockId;
                e.MaterialId = bi.MaterialId;
                e.SizeInPixel = bi.SizeInPixel;
                RefreshPageElementUI(e);
                break;
            case PageElementType.PartsImage:
                //只保留模型里还在的积木
                PartsImage pi = (PartsImage)pe;
                // Example: ids [3,7,9] with block 7 deleted become [3,9]. If none remain, no
                // element is made, and it is gone after the next save.
                List<int> ids = pi.InstanceIDs.FindAll(i => Creator.Instance.Blocks.ContainsKey(i));
                if (ids.Count == 0)
                    break;
                e = NewElement<RawImage>(pe.Type, pos, pe.ID);
                e.InstanceIDs = ids;
                e.AngleX = pi.AngleX;
                e.AngleY = pi.AngleY;
                e.SizeInPixel = pi.SizeInPixel;
                RefreshPageElementUI(e);
                break;
            default:
                e = NewPoint(pe.Type, pos, pe.ID);
                ArrowStart start = pe as ArrowStart;
                RectTopLeft topLeft = pe as RectTopLeft;
                // At most one of these casts succeeds, depending on which kind of start point was
                // saved.
                if (start != null)
                    e.ArrowEndID = start.ArrowEndID;
                if (topLeft != null)
                    e.RectBottomRightID = topLeft.RectBottomRightID;
                break;
        }
    }

    //在当前页新建元素; id 为空则新建 id
    PageElementUI NewElement<T>(PageElementType type, Vector2 pos, string id) where T : Component
    {
        GameObject go = new GameObject(type.ToString(), typeof(RectTransform)) { layer = 5 };
        go.AddComponent<T>();
        go.transform.SetParent(PageRoot, false);
        go.transform.localPosition = pos;
        PageElementUI e = go.AddComponent<PageElementUI>();
        e.ElementType = type;
        // Loaded elements keep their saved ids so the links between points survive a reload; new
        // ones get a GUID.
        e.ID = id ?? Guid.NewGuid().ToString();
        // Always added to the current page.
        Pages[CurrentPage].AddElement(e);
        return e;
    }

    void NewText(string text, int fontSize, Vector2 pos, string id)
    {
        Text t = NewElement<Text>(PageElementType.TextBox, pos, id).GetComponent<Text>();
        t.text = text;
        t.font = TextFont;
        t.fontSize = fontSize;
        t.color = Color.black;
        // Overflow stops wrapping, and the rect is sized to the text's preferred size plus a small
        // margin.
        t.horizontalOverflow = HorizontalWrapMode.Overflow;
        (t.transform as RectTransform).sizeDelta = new Vector2(t.preferredWidth + 10, t.preferredHeight + 3);
    }

    //指引线/指引框的控制点
    PageElementUI NewPoint(PageElementType type, Vector2 pos, string id)
    {
        PageElementUI e = NewElement<Image>(type, pos, id);
        e.Image = e.GetComponent<Image>();
        e.Image.color = Color.red;
        (e.transform as RectTransform).sizeDelta = new Vector2(12, 12);
        return e;
    }

    //把起点 a 和终点 b 连成指引线或指引框
    void Link<T>(PageElementUI a, PageElementUI b) where T : GuideLine
    {
        // The end id is stored on the start point so that LoadPages can link them again.
        if (a.ElementType == PageElementType.ArrowStart)
            a.ArrowEndID = b.ID;
        else
            a.RectBottomRightID = b.ID;
        GameObject go = new GameObject(typeof(T).Name, typeof(RectTransform)) { layer = 5 };
        go.transform.SetParent(PageRoot, false);
        T g = go.AddComponent<T>();
        g.Points = new PageElementUI[] { a, b };
        // Both points get a LinePointControl whose Index matches their slot in Points, so
        // UpdateControlPosition(Index) moves the right one.
        for (int i = 0; i < 2; i++)
        {
            LinePointControl lpc = g.Points[i].gameObject.AddComponent<LinePointControl>();
            lpc.Graphics = g;
            lpc.Index = i;
        }
        // Draws the first shape from the points' current positions.
        g.UpdatePosition();
    }

    public void AddTextBox()
    {
        // Empty input is ignored; new text uses size 24 at the page centre.
        if (TextInput.text.Length > 0)
            NewText(TextInput.text, 24, Vector2.zero, null);
    }

    //选中的第一块积木的单件图
    public void AddBlockImage()
    {
        if (Creator.Instance.SelectedBlocks.Count == 0)
            return;
        // Takes the first block in the dictionary's enumeration.
        BlockInstance block = Creator.Instance.SelectedBlocks.Values.First();
        PageElementUI e = NewElement<RawImage>(PageElementType.BlockImage, Vector2.zero, null);
        e.BlockId = block.Ref.ID;
        e.MaterialId = block.MaterialId;
        e.SizeInPixel = 540;
        RefreshPageElementUI(e);
    }

    //选中积木的组装图, 没有选中时用当前步骤的积木
    public void AddPartsImage()
    {
        List<int> ids = Command.CmdGetSelection();
        // With nothing selected, the current step's parts are used; with neither, nothing is
        // added.
        if (ids.Count == 0 && currentStep != null)
            ids = currentStep.Parts.Keys.ToList();
        if (ids.Count == 0)
            return;
        PageElementUI e = NewElement<RawImage>(PageElementType.PartsImage, Vector2.zero, null);
        e.InstanceIDs = ids;
        e.SizeInPixel = 540;
        RefreshPageElementUI(e);
    }

    public void AddArrow()
    {
        Link<GuideLine>(NewPoint(PageElementType.ArrowStart, new Vector2(-60, 60), null), NewPoint(PageElementType.ArrowEnd, new Vector2(60, -60), null));
    }

    public void AddFrame()
    {
        Link<GuideFrame>(NewPoint(PageElementType.RectTopLeft, new Vector2(-100, 100), null), NewPoint(PageElementType.RectBottomRigth, new Vector2(100, -100), null));
    }

    //把积木图/组装图渲染到元素自己的贴图上; 显示大小与分辨率无关 (PDF 用 1080 渲染, 编辑页是其一半)
    void RenderElement(PageElementUI e)
    {
        if (e == null)
            return;
        // Out-of-range sizes are pulled in: 10 becomes 64 and 5000 becomes 4096.
        e.SizeInPixel = Mathf.Clamp(e.SizeInPixel, 64, 4096);
        GameObject view = Blockshow.Targer.gameObject;
        int size;
        if (e.ElementType == PageElementType.BlockImage)
        {
            size = Command.CmdCreateBlockPreview(view, e.BlockId, e.MaterialId, e.SizeInPixel);
        }
        else
        {
            Blockshow.x = e.AngleX;
            Blockshow.y = e.AngleY;
            Blockshow.InitPos();
            size = Command.CmdCreateBlockSetPreview(view, e.InstanceIDs, e.SizeInPixel);
        }
        Camera cam = Blockshow.GetComponent<Camera>();
        // The preview call returns the texture size in pixels, which sets both the camera size and
        // the texture.
        cam.orthographicSize = size / (float)e.SizeInPixel;
        e.Rendertexture = new RenderTexture(size, size, 32);
        e.GetComponent<RawImage>().texture = e.Rendertexture;
        (e.transform as RectTransform).sizeDelta = Vector2.one * size * 540f / e.SizeInPixel;
        // The camera renders into this texture at the end of the frame, and RenderQueue then
        // detaches it.
        cam.targetTexture = e.Rendertexture;
    }
    #endregion

    #region 页面元素编辑
    public void DisabledDelElementBtn()
    {
        DelElementBtn.interactable = false;
        // RemoveAllListeners removes only listeners added in code, not ones set in the inspector.
        DelElementBtn.onClick.RemoveAllListeners();
    }

    public void DisabledTurnBtn()
    {
        TurnLeftBtn.interactable = false;
        TurnLeftBtn.onClick.RemoveAllListeners();
        TurnUpwardsBtn.interactable = false;
        TurnUpwardsBtn.onClick.RemoveAllListeners();
    }

    public void DisabledPixelInput()
    {
        PixelInputField.interactable = false;
        PixelInputField.onEndEdit.RemoveAllListeners();
        RefreshPixelBtn.interactable = false;
    }

    //刷新分辨率按钮: 按输入框的值重新渲染选中的图片
    public void RefreshPixel()
    {
        // Runs whatever onEndEdit handler is attached; after DisabledPixelInput there is none, so
        // it does nothing.
        PixelInputField.onEndEdit.Invoke(PixelInputField.text);
    }

    public void CurrentPageDelElement(PageElementUI element)
    {
        // Removed from the render queue first, so a deleted element is not rendered.
        refreshElements.Remove(element);
        Pages[CurrentPage].DelElement(element);
    }

    public void PageElementUIRotation(Vector2 angles, PageElementUI element)
    {
        element.AngleX = angles.x;
        element.AngleY = angles.y;
        RefreshPageElementUI(element);
    }

    public void RefreshPageElementUI(PageElementUI element)
    {
        // Queues the element once, then makes sure the render loop is running.
        if (!refreshElements.Contains(element))
            refreshElements.Add(element);
        StartRenderStepImg();
    }
    #endregion
}
