/*
 * Tints the tool icon with the chosen table colour.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 喷涂工具按钮：图标显示当前喷涂颜色
/// </summary>
public class PaintTool : MonoBehaviour
{
    public Image Icon;

    public void SetBtnColor(ColorTable.Row row)
    {
        // 颜色写作 "(r.g.b)"，0-255
        string[] rgb = row.Color.Replace("(", string.Empty).Replace(")", string.Empty).Split('.');
        // Each channel is divided by 255; float.Parse follows the current culture.
        Icon.color = new Color(float.Parse(rgb[0]) / 255, float.Parse(rgb[1]) / 255, float.Parse(rgb[2]) / 255);
    }
}
