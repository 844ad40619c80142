/*
 * Builds a hue strip one pixel high at Start, and turns a 0..1 slider value into a fully saturated
 * hue using piecewise linear channels.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 色相条：从左到右 0..1 为红→黄→绿→青→蓝→品红→红
/// </summary>
public class ColorRGB : MonoBehaviour
{
    public int Size = 64;     // 色相条贴图宽度

    void Start()
    {
        Texture2D tex = new Texture2D(Size, 1);
        for (int i = 0; i < Size; i++)
        {
            tex.SetPixel(i, 0, GetColorBySliderValue(i / (Size - 1f)));
        }
        tex.Apply();
        GetComponent<RawImage>().texture = tex;
    }

    /// <summary>
    /// 滑条位置（0..1）对应的纯色相
    /// </summary>
    public Color GetColorBySliderValue(float value)
    {
        float h = Mathf.Clamp01(value) * 6;
        // Each channel is a clamped tent over h in 0..6. At value 0.25, h is 1.5, which gives red
        // 0.5, green 1 and blue 0.
        return new Color(Mathf.Clamp01(Mathf.Abs(h - 3) - 1),
            Mathf.Clamp01(2 - Mathf.Abs(h - 2)),
            Mathf.Clamp01(2 - Mathf.Abs(h - 4)));
    }
}
