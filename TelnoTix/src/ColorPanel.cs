/*
 * Draws a saturation/value square for the current hue into a texture that is created once and then
 * reused, and moves the marker to the pointer on press and drag. SetColorPanel repaints the square
 * whenever the hue changes. MoveCircle turns the pointer into a position measured from the
 * bottom-left and clamped to Width×Height, and GetColorByPosition maps that position back to a
 * colour with the same formula the texture uses.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// 饱和度/明度面板：横向饱和度 0..1，纵向明度 0..1。
/// 圆圈（ColorCircle）锚在面板左下角，anchoredPosition 在 0..Width × 0..Height 内
/// </summary>
public class ColorPanel : MonoBehaviour, IPointerDownHandler, IDragHandler
{
    public int Width = 256;
    public int Height = 256;
    public int Size = 32;             // 面板贴图边长
    public ColorCircle Circle;

    private Texture2D tex;
    private Color hue = Color.red;

    void Start()
    {
        SetColorPanel(hue);
    }

    public Color GetColorByPosition(Vector2 anchoredPos)
    {
        return GetColor(anchoredPos.x / Width, anchoredPos.y / Height);
    }

    Color GetColor(float s, float v)
    {
        // Example with a red hue, s 0.5 and v 0.5: the lerp gives (1, 0.5, 0.5) and scaling gives
        // (0.5, 0.25, 0.25). The multiply also halves alpha, so alpha is reset to 1 next.
        Color c = Color.Lerp(Color.white, hue, s) * Mathf.Clamp01(v);
        c.a = 1;
        return c;
    }

    public void SetColorPanel(Color hue)
    {
        this.hue = hue;
        if (tex == null)
        {
            tex = new Texture2D(Size, Size);
            GetComponent<RawImage>().texture = tex;
        }
        for (int x = 0; x < Size; x++)
        {
            for (int y = 0; y < Size; y++)
            {
                // Dividing by Size - 1 lets the last column reach exactly 1: with Size 32, pixel
                // 31 maps to 1.0.
                tex.SetPixel(x, y, GetColor(x / (Size - 1f), y / (Size - 1f)));
            }
        }
        tex.Apply();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        MoveCircle(eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        MoveCircle(eventData);
    }

    // 把圆圈移到指针处（限制在面板内），再取色
    void MoveCircle(PointerEventData eventData)
    {
        Vector2 pos;
        RectTransform rect = transform as RectTransform;
        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, eventData.position, eventData.pressEventCamera, out pos))
            return;
        // The local point is measured from the pivot, so adding pivot times size moves the origin
        // to the corner: pivot 0.5 and Width 256 turn local 0 into 128.
        pos += new Vector2(rect.pivot.x * Width, rect.pivot.y * Height);
        (Circle.transform as RectTransform).anchoredPosition = new Vector2(Mathf.Clamp(pos.x, 0, Width), Mathf.Clamp(pos.y, 0, Height));
        Circle.SetShowColor();
    }
}
