/*
 * Drives a toggle that opens a group of child selection tools and reapplies whichever child tool
 * is currently chosen. Start wires the toggle to ClickUI, registers the children's hotkeys and
 * hides the group. Each Click method forwards one selection mode to Command, and
 * SwitchingSelectionTool steps through the modes in turn. The static Instance points at the most
 * recently enabled component and is cleared when any one of them is disabled.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Command;

/// <summary>
/// 单选工具,点击后激活子节点,切换子节点点击后会覆盖上一个工具最后执行一次该工具。
/// </summary>
public class SingleSelectionTool : MonoBehaviour
{
    public GameObject ChildUI;
    public Image Icon;
    static SingleSelectionTool m_instance;

    public static SingleSelectionTool Instance { get { return m_instance; } }

    private void Start()
    {
        Toggle toggle = this.GetComponent<Toggle>();
        toggle.onValueChanged.AddListener(ClickUI);
        // Only direct children of ChildUI are scanned; those with a UIHotKey register their
        // listener before the group is hidden.
        foreach (Transform item in ChildUI.transform)
        {
            UIHotKey hotKey = item.GetComponent<UIHotKey>();
            if (hotKey)
            {
                hotKey.AddListenerFunction();
            }
        }
        ChildUI.SetActive(false);
    }

    private void Update()
    {

    }

    private void OnEnable()
    {
        m_instance = this;
    }

    private void OnDisable()
    {
        m_instance = null;
    }

    /// <summary>
    /// 点击UI
    /// </summary>
    public void ClickUI(bool isOn)
    {
        // Switching the toggle off does nothing; only switching it on reapplies a tool.
        if (isOn)
        {
            ClickSelectionTool();
        }
    }

    /// <summary>
    /// 显示子按键
    /// </summary>
    public void ShowChildBtn()
    {
        ChildUI.SetActive(true);
    }

    /// <summary>
    /// 点击筛选工具，使用上一次点击的筛选工具.
    /// </summary>
    public void ClickSelectionTool()
    {
        foreach (Transform child in ChildUI.transform)
        {
            // Inactive children are skipped, so a hidden tool whose toggle is still on is not run
            // again.
            if (!child.gameObject.activeSelf)
            {
                continue;
            }
            Toggle toggle = child.GetComponent<Toggle>();
            if (toggle && toggle.isOn)
            {
                // Invokes the child's listeners with true without changing isOn, so the already
                // selected tool runs again even though its toggle state does not change.
                toggle.onValueChanged.Invoke(true);
            }
        }
    }

    /// <summary>
    /// 点击单选工具
    /// </summary>
    public void ClickSingleSelectionTool()
    {
        Command.CmdSelect(SelectMode.Single);
    }

    /// <summary>
    /// 点击全选工具
    /// </summary>
    public void ClickMultipleSelectionTool()
    {
        Command.CmdSelect(SelectMode.Normal);
    }

    /// <summary>
    ///  点击连通选择工具
    /// </summary>
    public void ClickConnectedSelectionTool()
    {
        Command.CmdSelect(SelectMode.Connectivity);
    }

    /// <summary>
    ///  点击相同颜色选择工具
    /// </summary>
    public void ClickColorSelectionTool()
    {
        Command.CmdSelect(SelectMode.Color);
    }

    /// <summary>
    /// 点击相同形状选择工具
    /// </summary>
    public void ClickShapeSelectionTool()
    {
        Command.CmdSelect(SelectMode.Shape);
    }

    /// <summary>
    /// 点击相同颜色和形状选择工具
    /// </summary>
    public void ClickColorAndShapeSelectionTool()
    {
        Command.CmdSelect(SelectMode.ColorAndShape);
    }

    /// <summary>
    /// 点击反选工具
    /// </summary>
    public void ClickInvertSelectionTool()
    {
        Command.CmdSelectInvert();
        Debug.Log("ClickInvertSelectionTool");
    }

    /// <summary>
    /// 使用热键切换筛选工具
    /// </summary>
    public void SwitchingSelectionTool()
    {
        SelectMode mode = CmdGetCurrentMode();
        bool next = false;
        // Walks the values in the order Enum.GetValues returns them and selects the one right
        // after the current mode. For example, with values A, B, C and current mode B, the pass
        // over B sets next, and the pass over C selects C.
        foreach (SelectMode item in Enum.GetValues(typeof(SelectMode)))
        {
            if (next)
            {
                CmdSelect(item);
                return;
            }
            if (item == mode)
            {
                next = true;
            }
        }
        // Reached when the current mode is the last value or is not found, which wraps the cycle
        // back to Normal.
        CmdSelect(SelectMode.Normal);
    }
}
