/*
 * Turns one colour-table row into a clickable palette toggle. InitColor parses the row's colour
 * string into the icon tint. AddListener wires the toggle to one of three handlers: filter blocks,
 * set the paint colour, or set the default colour. Each handler acts only when the toggle turns
 * on, and then hides the colour panel.
 */
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.Events;
using System;

public class ColorBtn : MonoBehaviour
{
    public ColorTable.Row Row;        //ID：方块ID   Name 方块名称   Color 颜色表
    public Image Icon;                // solid line图标 ；
    public GameObject UIColorTool;    // ColorTool 
    public PaintTool PaintTool;       // 喷涂工具
    public Settings Settings;         // 预设系统
    public SelectColor OnSelectColor;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void InitColor()
    {
        Row.Color = Row.Color.Replace("(", string.Empty);       //替换为空
        Row.Color = Row.Color.Replace(")", string.Empty);
        // Because Row is stored by reference, stripping the brackets also changes the caller's
        // row; calling this again does nothing more, since Replace finds no brackets.
        string[] RGB = Row.Color.Split('.');
        // For example, "(255.128.0)" becomes "255.128.0" and splits into 255, 128 and 0, giving
        // the tint (1, 0.502, 0); alpha stays at 1.
        Icon.color = new Color(float.Parse(RGB[0]) / 255, float.Parse(RGB[1]) / 255, float.Parse(RGB[2]) / 255);
    }

    private void SelectPaintColor(bool _IsOn)
    {
        if (_IsOn)
        {
            PaintTool.SetBtnColor(Row);
            Command.CmdPaintSetColer(Row.ID);//喷涂颜色
            UIColorTool.SetActive(false);
        }
    }

    private void SetDefaultColor(bool _IsOn)
    {
        if (_IsOn)
        {
            Settings.SetBtnColor(Row);
            UIColorTool.SetActive(false);
        }

    }
    private void FilterBlockByColor(bool _IsOn)
    {
        if (_IsOn)
        {
            // The block UI is refreshed only after the command has sent the chosen ID, and
            // FindObjectOfType expects a BlockUI to exist in the scene.
            Command.CmdBlockSelectColor(Row.ID);
            BlockUI m_BlockUI = FindObjectOfType<BlockUI>();
            m_BlockUI.ChangeBlockColor();
            UIColorTool.SetActive(false);
        }
    }
    /// <summary>
    /// Any Type other than 1, 2 or 3 leaves the toggle unwired. Each call adds another handler, so
    /// calling twice makes a handler run twice.
    /// </summary>
    public void AddListener(int Type)
    {
        //1：过滤  2：涂色 3：默认
        Toggle _Toggle = GetComponent<Toggle>();
        if (Type == 1)
            _Toggle.onValueChanged.AddListener(FilterBlockByColor);
        if (Type == 2)
            _Toggle.onValueChanged.AddListener(SelectPaintColor);
        if (Type == 3)
            _Toggle.onValueChanged.AddListener(SetDefaultColor);
    }

    public delegate void SelectColor(bool _IsOn);
}
