/*
 * Runs the editing screen. It builds the part list from the blocks table, with tag text from the
 * tag files and icons tinted in the current colour; outside show and guide modes, clicking an
 * entry creates a new block, loads it and hands it to SelectState. Each frame it first fires hot
 * keys and then refreshes the status bar from the selected or hovered block. Tag changes feed back
 * into the same list entries and the status button. It also holds the viewport margins, the pop-up
 * tips and the part-list CSV export.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// 编辑界面：积木列表、状态栏、标注、弹出提示、工具按钮与热键
/// </summary>
public class BlockUI : MonoBehaviour
{
    public static BlockUI Instance { get; private set; }

    public GameObject TipsObj;          // 共用的提示框（带 Tips）
    public PopTips PopTips;             // 为空时在场景里找
    public Button ShowBlockBtn;         // 显示隐藏的积木
    public StatusBar StatusBar;
    public TagEditor TagEditor;
    public Transform BlockContent;      // 积木列表容器
    public GameObject BlockItem;        // 列表条目模板：Button + 子 Text，可选子 Image "Icon"

    // 建造模式下 3D 视口四边留给界面的像素
    public float ViewLeft, ViewTop, ViewRight, ViewBottom;

    private UIHotKey[] hotKeys;
    private Dictionary<string, GameObject> items = new Dictionary<string, GameObject>();
    private string statusId;

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        // The static is cleared only if no other BlockUI has replaced it in the meantime.
        if (Instance == this)
            Instance = null;
    }

    void Start()
    {
        ThemeManager.SelectStartupTheme();
        LastCameraViewport();
        if (ShowBlockBtn)
            ShowBlockBtn.interactable = false;
        if (StatusBar)
        {
            // The tag button stays hidden until the status bar shows a block. Its handler reads
            // statusId when clicked, so it always edits the part currently shown.
            StatusBar.TagEditorBtn.gameObject.SetActive(false);
            StatusBar.TagEditorBtn.onClick.AddListener(() => TagEditor.ShowTagEditorUI(statusId));
        }
        InitBlockList();
    }

    void Update()
    {
        HotKeys();
        UpdateStatus();
    }

    /// <summary>
    /// 积木列表：每个未隐藏的目录行一个按钮，点击后新建积木跟随鼠标
    /// </summary>
    void InitBlockList()
    {
        if (BlockContent == null || UIdataManager.Instance == null)
            return;
        // Table data is loaded on demand if nothing has loaded the blocks table yet.
        if (!UIdataManager.Instance.BlocksTable.IsLoaded())
            UIdataManager.Instance.InitData();
        List<TagEditor.BlockTag> tags = new List<TagEditor.BlockTag>();
        TagEditor.LoadAll(Application.streamingAssetsPath + "/Tag/", ref tags);
        foreach (BlocksTable.Row row in UIdataManager.Instance.BlocksTable.GetRowList())
        {
            // Hide is compared trimmed and lower-cased, so "1", "TRUE" or " Yes " all drop the
            // row.
            string hide = row.Hide.Trim().ToLower();
            if (hide == "1" || hide == "true" || hide == "yes")
                continue;
            GameObject go = Instantiate(BlockItem);
            go.name = row.ID;
            go.SetActive(true);
            go.transform.SetParent(BlockContent);
            go.transform.localScale = Vector3.one;
            // The click handler captures this row's ID.
            string id = row.ID;
            go.GetComponent<Button>().onClick.AddListener(() => CreateBlock(id));
            items[id] = go;
            // The first tag with this ID wins, and null entries in the loaded list are skipped.
            TagEditor.BlockTag tag = tags.Find(t => t != null && t.ID == id);
            SetItemText(go, row, tag == null ? null : tag.Tag);
        }
        ChangeBlockColor();
    }

    void SetItemText(GameObject go, BlocksTable.Row row, string tag)
    {
        // For example, name "Brick 2x4" with tag "base" reads "Brick 2x4 [base]"; with no tag,
        // only the name is shown.
        go.GetComponentInChildren<Text>().text = string.IsNullOrEmpty(tag) ? row.Name : row.Name + " [" + tag + "]";
    }

    void CreateBlock(string id)
    {
        Creator creator = Creator.Instance;
        // 展示模式、说明书模式（只能选择）不新建积木
        if (creator.ShowMode || Global.GuideMode)
            return;
        // A block still being moved is cancelled before the new one is created, so only one block
        // follows the mouse.
        if (creator.IsCurrentState<MoveState>())
            creator.CurrentState<MoveState>().Cancel();
        BlockInstance block = BlockInstanceManager.Create(id, Global.CurrentColor);
        // Load must run before the block is passed on, since it sets up the renderers, the
        // colliders and the instance ID.
        block.Load();
        creator.GetState<SelectState>().CreateBlock(block);
    }

    /// <summary>
    /// 列表图标显示新建积木的颜色
    /// </summary>
    public void ChangeBlockColor()
    {
        ColorTable.Row row = UIdataManager.Instance.ColorTable.Find_ID(Global.CurrentColor);
        if (row == null)
            return;
        // Only the parentheses are stripped here; for example, "(0.85.19)" gives roughly (0, 0.33,
        // 0.07) with full alpha. Entries without an Icon child are left unchanged.
        string[] rgb = row.Color.Replace("(", string.Empty).Replace(")", string.Empty).Split('.');
        Color color = new Color(float.Parse(rgb[0]) / 255, float.Parse(rgb[1]) / 255, float.Parse(rgb[2]) / 255);
        foreach (GameObject go in items.Values)
        {
            Transform icon = go.transform.Find("Icon");
            if (icon)
                icon.GetComponent<Image>().color = color;
        }
    }

    public void UpdateBlockTag(TagEditor.BlockTag tag)
    {
        GameObject go;
        if (items.TryGetValue(tag.ID, out go))
            SetItemText(go, UIdataManager.Instance.GetBlockRow(tag.ID), tag.Tag);
        // The status button is updated only if it currently shows this part; an empty tag shows
        // the placeholder label.
        if (StatusBar && statusId == tag.ID)
            StatusBar.SetTagBtnText(string.IsNullOrEmpty(tag.Tag) ? "无标注" : tag.Tag);
    }

    /// <summary>
    /// 状态栏显示选中（没有选中时为鼠标下）的积木；指针在界面上时保持不变
    /// </summary>
    void UpdateStatus()
    {
        Creator creator = Creator.Instance;
        if (StatusBar == null || creator == null)
            return;
        // While the pointer is over the UI, the last block stays shown, so moving onto the tag
        // button doesn't clear the status.
        if (EventSystem.current != null && EventSystem.current.IsPointerOverGameObject())
            return;
        // When there is a selection, the first block the dictionary enumerates wins over the
        // hovered one.
        BlockInstance block = creator.SelectedBlocks.Count > 0 ? creator.SelectedBlocks.Values.First() : creator.HoverBlock;
        string id = block ? block.Ref.ID : null;
        // The bar is rewritten only when the shown part ID changes, so two blocks of the same part
        // count as no change.
        if (id == statusId)
            return;
        statusId = id;
        StatusBar.TagEditorBtn.gameObject.SetActive(id != null);
        if (id == null)
        {
            StatusBar.SetText(string.Empty);
            return;
        }
        BlocksTable.Row row = UIdataManager.Instance.GetBlockRow(id);
        // A part missing from the table shows its ID in place of the name.
        StatusBar.SetText("积木名:" + (row != null ? row.Name : id) + "  积木ID:" + id);
        StatusBar.SetTagBtnText(TagEditor.GetBlockTag(id));
    }

    /// <summary>
    /// 热键：修饰键须完全一致；输入框获得焦点时不处理
    /// </summary>
    void HotKeys()
    {
        GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
        if (selected && selected.GetComponent<InputField>())
            return;
        bool ctrl = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
        bool shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        bool alt = Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
        foreach (UIHotKey uiHotKey in FindHotKeys())
        {
            HotKey key = uiHotKey.HotKey;
            if (key == null || key.Key == KeyCode.None)
                continue;
            // Modifiers must match exactly: a Ctrl+Z key does not fire on Ctrl+Shift+Z, and a
            // plain Z key does not fire while Ctrl is held.
            if (ctrl != ((key.Modifers & EventModifiers.Control) != 0) || shift != ((key.Modifers & EventModifiers.Shift) != 0)
                || alt != ((key.Modifers & EventModifiers.Alt) != 0))
                continue;
            // A key fires on press, or on release when its type is KeyUp.
            if (key.Type == EventType.KeyUp ? Input.GetKeyUp(key.Key) : Input.GetKeyDown(key.Key))
                key.OnHotKey.Invoke();
        }
    }

    // 包括收起的子菜单里未激活的按钮
    UIHotKey[] FindHotKeys()
    {
        if (hotKeys == null)
            hotKeys = (UIHotKey[])Resources.FindObjectsOfTypeAll(typeof(UIHotKey));
        return hotKeys;
    }

    public void ToolBtnIsOn(UIHotKey.HotKeyID id, bool on)
    {
        foreach (UIHotKey uiHotKey in FindHotKeys())
        {
            // Every button with this ID is switched, not just the first one.
            if (uiHotKey.KeyID == id)
                uiHotKey.IsOn(on);
        }
    }

    public void ShowBlockBtnOn()
    {
        if (ShowBlockBtn)
            ShowBlockBtn.interactable = true;
    }

    public void ShowPopTips(string text)
    {
        if (PopTips == null)
            PopTips = FindObjectOfType<PopTips>();
        PopTips.ShowPopTIps(text);
    }

    public void LastCameraViewport()
    {
        Global.SetViewSize(ViewLeft, ViewTop, ViewRight, ViewBottom);
    }

    /// <summary>
    /// 零件清单：每种零件每种颜色一行
    /// </summary>
    public void BOM2CSV(string path)
    {
        StringBuilder sb = new StringBuilder("ID,Name,ColorID,ColorName,Count\r\n");
        // There is one group per pair of part ID and material, sorted by part ID and then material
        // ID as strings. For example, three blocks of one part in material "1" and one in "21"
        // give two rows, with counts 3 and 1.
        var groups = Creator.Instance.Blocks.Values.GroupBy(b => new { b.Ref.ID, b.MaterialId })
            .OrderBy(g => g.Key.ID).ThenBy(g => g.Key.MaterialId);
        foreach (var g in groups)
        {
            BlocksTable.Row row = UIdataManager.Instance.GetBlockRow(g.Key.ID);
            ColorTable.Row color = UIdataManager.Instance.ColorTable.Find_ID(g.Key.MaterialId);
            string[] cells = { g.Key.ID, row != null ? row.Name : "", g.Key.MaterialId, color != null ? color.Name : "", g.Count().ToString() };
            sb.Append(string.Join(",", cells.Select(CsvCell))).Append("\r\n");
        }
        // UTF8Encoding(true) writes a byte-order mark before the text, and rows end in CRLF.
        File.WriteAllText(path, sb.ToString(), new UTF8Encoding(true));
    }

    static string CsvCell(string s)
    {
        s = s ?? string.Empty;
        // Null becomes empty. A cell is quoted only if it holds a comma, quote, CR or LF, and
        // inner quotes are doubled; for example, a,b becomes "a,b" and say "hi" becomes "say
        // ""hi""".
        return s.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? s : "\"" + s.Replace("\"", "\"\"") + "\"";
    }
}
