/*
 * Ties a draggable point to its GuideGraphics: dragging updates control point Index and then the
 * whole figure, and enabling or disabling the point shows or hides the line.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TelnoTix;

//指引线的连接点绑定脚本
public class LinePointControl : MonoBehaviour,IDragHandler
{

    public GuideGraphics Graphics;
    public int Index;
    public void OnDrag(PointerEventData eventData)
    {
        Graphics.UpdateControlPosition(Index);
        Graphics.UpdatePosition();
    }

    private void OnEnable()
    {
        if (Graphics != null)
        {
            Graphics.ShowLine();
        }
    }

    private void OnDisable()
    {
        if (Graphics != null)
        {
            Graphics.HideLine();
        }
    }
}
