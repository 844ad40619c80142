/*
 * A colour-picker marker that reports its anchored position through GetColorFromPos. It does this
 * while being dragged and when SetShowColor is called after the palette changes.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ColorCircle : MonoBehaviour, IDragHandler
{
    private RectTransform rectTrans;
    public int Width = 256;
    public int Height = 256;

    /// <summary>
    /// A listener maps a panel position to a colour; if several are attached, the multicast call
    /// returns only the last one's result.
    /// </summary>
    public delegate Color RetureTextueColor(Vector2 pos);
    public event RetureTextueColor GetColorFromPos;

    void Start()
    {
        rectTrans = GetComponent<RectTransform>();
    }

    /// <summary>
    /// Raising the event with no listener throws, so ColorManager's OnEnable subscription must be
    /// in place before a drag.
    /// </summary>
    public void OnDrag(PointerEventData eventData) //拖动
    {
        //给 ColorManager 的函数 GetColorFromPos传递参数
        GetColorFromPos(rectTrans.anchoredPosition); //（1）
    }

    /// <summary>
    /// 变化色彩面板变化颜色
    /// </summary>
    public void SetShowColor()
    {
        //给 ColorManager 的函数 GetColorFromPos传递参数
        GetColorFromPos(rectTrans.anchoredPosition);  //（2）
       
    }

    public void AddColorListener(RetureTextueColor listener)
    {
        GetColorFromPos += listener;
    }

    public void RemoveColorListener(RetureTextueColor listener)
    {
        GetColorFromPos -= listener;
    }
}
