/*
 * Builds the colour palette once, at start-up, from a CSV table. It clears the editor children
 * from the three group containers and loads the table. It then clones the template once for each
 * row, sets up that clone's tooltip and ColorBtn, and parents it by the row's Type. The panel then
 * hides itself. Show toggles it, and each time it is disabled the tooltip is hidden too.
 * GetColorFromID searches the same loaded rows.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.Events;
using System;

public class ColorTool : MonoBehaviour
{
    public TextAsset Csv;          //csv
    public GameObject Solid;       //solid Line
    public GameObject Transparent; //transparent
    public GameObject Matallic;    //metallic
    public GameObject Temp;        //模板
    public RectTransform Canvas;   //画布
    public int Type;               //功能类型
    public GameObject Tips;        //弹出
    public PaintTool PaintTool;    //喷涂系统
    public Settings Settings;     //预设系统
    private ColorTable CT = new ColorTable();

    private void Awake()
    {
    }

    void Start()
    {
        // Editor placeholders are removed from all three containers before building.
        foreach (Transform go in Solid.transform)     // solidline
        {
            // Destroy is deferred until the end of the frame, so removing children while iterating
            // over the transform does not disturb the loop.
            Destroy(go.gameObject);
        }

        foreach (Transform go in Transparent.transform)     // Transparent
        {
            Destroy(go.gameObject);
        }

        foreach (Transform go in Matallic.transform)     // Metallic
        {
            Destroy(go.gameObject);
        }

        CT.Load(Csv);                                      // 加载颜色表
        foreach (ColorTable.Row RL in CT.GetRowList())
        {
            GameObject _Go = Instantiate(Temp);
            _Go.name = RL.ID;                              //名称为ID号
            ShowTips m_ShowTips = _Go.GetComponent<ShowTips>();
            m_ShowTips.TipsText = RL.Name;                 //名标显示
            _Go.SetActive(true);
            ColorBtn m_ColorBtn = _Go.GetComponent<ColorBtn>();  //颜色按钮脚本
            m_ColorBtn.UIColorTool = this.gameObject;
            m_ColorBtn.Row = RL;
            // The handlers read PaintTool and Settings only when the toggle changes, so assigning
            // those fields a few lines later is still in time.
            m_ColorBtn.AddListener(Type);
            m_ColorBtn.InitColor();

            m_ColorBtn.PaintTool = this.PaintTool;
            m_ColorBtn.Settings = this.Settings;
            // Type must match exactly, including case; a row with any other Type is never parented
            // and stays at the scene root.
            if (RL.Type == "Solid Line")
                _Go.transform.SetParent(Solid.transform);
            if (RL.Type == "Transparent")
                _Go.transform.SetParent(Transparent.transform);
            if (RL.Type == "Metallic")
                _Go.transform.SetParent(Matallic.transform);

            // SetParent keeps the world transform by default, which changes the local scale under
            // a scaled canvas; this resets it to 1.
            _Go.transform.localScale = new Vector3(1, 1, 1);
        }
        // Start runs only if the object begins active, so the panel must start visible to be
        // built; disabling it here also fires OnDisable, which hides Tips.
        this.gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
    }

    private void OnDisable()
    {
        Tips.SetActive(false);
    }

    public void Show()
    {
        this.gameObject.SetActive(!gameObject.activeSelf);
    }

    IEnumerator Rebuild()
    {
        yield return null;
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// A linear, case-sensitive search: with duplicate IDs the first row wins, an unknown ID
    /// returns null, and the result is empty until Start has loaded the table.
    /// </summary>
    public ColorTable.Row GetColorFromID(string ID)
    {
        foreach (ColorTable.Row RL in CT.GetRowList())
        {
            if (RL.ID == ID)
                return RL;
        }
        return null;
    }
}
