/*
 * Loads setting.ini from the data folder, applies the stored values, and writes each change back
 * straight away. Awake sets only the two mouse speeds in Global. Start waits one frame, then
 * pushes every stored value into the game and, where present, into the Settings panel, and builds
 * the recent-files menu. OpenRecent keeps that list ordered, unique and capped, and each menu
 * entry reopens its file through the same method.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 设置文件 Application.dataPath/setting.ini：启动时读取并应用，最近打开的文件列表在 [recent]
/// </summary>
public class BlockINI : MonoBehaviour
{
    public static BlockINI Instance { get; private set; }

    public Settings Settings;          // 设置面板
    public ColorTool ColorTool;        // 用来查颜色表
    public Transform RecentContent;    // 最近文件菜单（可为空）
    public GameObject RecentItem;      // 菜单条目模板：Button + 子 Text

    private const int MaxRecent = 10;
    private IniFile ini = new IniFile();
    private string path;

    void Awake()
    {
        Instance = this;
        path = Application.dataPath + "/setting.ini";
        ini.Load(path);
        // 速度先写入 Global，设置面板 OnEnable 回写的就是存档的值
        float f;
        // A missing or unparsable value leaves the current Global speed in place.
        if (float.TryParse(ini.Read("setting", "WheelSpeed"), out f))
            Global.MouseScrollWheelSpeed = f;
        if (float.TryParse(ini.Read("setting", "TranslationSpeed"), out f))
            Global.MouseTranslationSpeed = f;
    }

    IEnumerator Start()
    {
        // 等一帧：颜色表、Creator 的灯光在各自的 Start 里才准备好
        yield return null;
        ApplySettings();
        RefreshRecentMenu(RecentFiles());
    }

    void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
    }

    void ApplySettings()
    {
        float f;
        bool b;
        if (float.TryParse(ini.Read("setting", "WheelSpeed"), out f) && Settings)
            Settings.SetWheelSpeed(f);
        if (float.TryParse(ini.Read("setting", "TranslationSpeed"), out f) && Settings)
            Settings.SetTranslationSpeed(f);
        if (bool.TryParse(ini.Read("setting", "sound"), out b))
        {
            SoundController.IsSound = b;
            if (Settings) Settings.SoundBtn.isOn = b;
        }
        if (bool.TryParse(ini.Read("setting", "outline"), out b))
        {
            Command.CmdSetOutlineVisible(b);
            if (Settings) Settings.OutlineBtn.isOn = b;
        }
        if (float.TryParse(ini.Read("setting", "quality"), out f))
        {
            // Quality is parsed as a float and truncated, so a stored 2.7 selects level 2.
            Command.CmdSetQuality((int)f);
            if (Settings) Settings.GraphicsSettings.value = f;
        }
        string id = ini.Read("setting", "Color");
        // An empty value is skipped; an ID not found in the colour table also changes nothing,
        // because row is then null.
        if (id != string.Empty)
        {
            // The lookup of ColorTool is used when that field is set; otherwise the shared colour
            // table of UIdataManager is used.
            ColorTable.Row row = ColorTool ? ColorTool.GetColorFromID(id) : UIdataManager.Instance.ColorTable.Find_ID(id);
            if (row != null)
            {
                Global.CurrentColor = row.ID;
                if (Settings) Settings.SetBtnColor(row);
                if (BlockUI.Instance) BlockUI.Instance.ChangeBlockColor();
            }
        }
        string hex = ini.Read("BackgroudColor", "Color");
        // Only a six-character value is parsed; other lengths leave the camera colour alone, while
        // six non-hex characters make Convert throw.
        if (hex.Length == 6)
        {
            Color c = HexToColor(hex);
            Camera.main.backgroundColor = c;
            if (Settings) Settings.SetCameraColorUI(c);
        }
    }

    /// <summary>
    /// 写入并立即保存
    /// </summary>
    public void SetValue(string section, string key, string value)
    {
        ini.Write(section, key, value);
        ini.Save(path);
    }

    /// <summary>
    /// 颜色转 "RRGGBB"
    /// </summary>
    public static string ColorToHex(Color c)
    {
        Color32 c32 = c;
        // Alpha is dropped. Example: red 1, green 0, blue 0.2 becomes Color32 255, 0, 51, which
        // formats as FF0033.
        return string.Format("{0:X2}{1:X2}{2:X2}", c32.r, c32.g, c32.b);
    }

    public static Color HexToColor(string hex)
    {
        // Each pair of hex digits becomes one channel divided by 255; alpha is 1.
        return new Color(Convert.ToInt32(hex.Substring(0, 2), 16) / 255f,
            Convert.ToInt32(hex.Substring(2, 2), 16) / 255f,
            Convert.ToInt32(hex.Substring(4, 2), 16) / 255f);
    }

    /// <summary>
    /// 最近打开的文件放到最前，去重，最多 MaxRecent 个
    /// </summary>
    public void OpenRecent(string file)
    {
        List<string> files = RecentFiles();
        // Remove followed by Insert moves an existing entry to the front instead of duplicating
        // it: A,B,C with B opened becomes B,A,C.
        files.Remove(file);
        files.Insert(0, file);
        if (files.Count > MaxRecent)
            files.RemoveRange(MaxRecent, files.Count - MaxRecent);
        for (int i = 0; i < files.Count; i++)
        {
            ini.Write("recent", "File" + i, files[i]);
        }
        ini.Save(path);
        RefreshRecentMenu(files);
    }

    List<string> RecentFiles()
    {
        List<string> files = new List<string>();
        for (int i = 0; i < MaxRecent; i++)
        {
            string file = ini.Read("recent", "File" + i);
            if (file != string.Empty)
                files.Add(file);
        }
        return files;
    }

    void RefreshRecentMenu(List<string> files)
    {
        if (RecentContent == null || RecentItem == null)
            return;
        // The template may sit inside RecentContent, so it is kept. The other children are
        // destroyed, which Unity carries out at the end of the frame.
        foreach (Transform t in RecentContent)
        {
            if (t.gameObject != RecentItem)
                Destroy(t.gameObject);
        }
        for (int i = 0; i < files.Count; i++)
        {
            GameObject go = Instantiate(RecentItem);
            go.name = "Recent" + i;
            go.SetActive(true);
            go.transform.SetParent(RecentContent);
            go.transform.localScale = Vector3.one;
            // The value is copied into a local so that each listener captures its own file rather
            // than the shared loop index.
            string f = files[i];
            go.GetComponentInChildren<Text>().text = f;
            go.GetComponent<Button>().onClick.AddListener(() =>
            {
                Command.CmdFileLoad(f);
                // Reopening a file also moves it to the front and rebuilds the menu.
                OpenRecent(f);
            });
        }
    }
}
