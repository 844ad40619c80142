/*
 * Draws an arrow between two control points on a page and redraws it when they move.
 * UpdateControlPosition moves one point to the mouse, and UpdatePosition clears the old segments
 * and calls Draw again; subclasses change only Draw. DestroyGuideGraphics removes both points
 * through GuideUI before the graphic destroys itself.
 */
using UnityEngine;

//页面上的指引线: 在两个控制点 (ArrowStart -> ArrowEnd) 之间画箭头
public class GuideLine : GuideGraphics
{
    /// <summary>
    /// Index 0 is the start point and index 1 the end point, set by GuideUI.Link.
    /// </summary>
    public PageElementUI[] Points;

    //把第 p 个控制点移到鼠标处
    public override void UpdateControlPosition(int p)
    {
        Vector2 local;
        // When the screen point cannot be mapped into the parent's plane, the point stays where it
        // was.
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(Points[p].transform.parent as RectTransform, Input.mousePosition, null, out local))
        {
            Points[p].transform.localPosition = local;
        }
    }

    public override void UpdatePosition()
    {
        foreach (Transform t in transform)
        {
            // Each child is a drawn segment, so clearing them first keeps old segments from piling
            // up under the new ones.
            Destroy(t.gameObject);
        }
        // Local positions work because the points and this graphic share PageRoot as their parent.
        Draw(new Vector2[] { Points[0].transform.localPosition, Points[1].transform.localPosition });
    }

    //编辑页是 PDF 页的一半大小, 线宽也取一半
    protected virtual void Draw(Vector2[] points)
    {
        new PdfArrow { Mask = gameObject, Width = 10 }.Init(points);
    }

    public override void ShowLine()
    {
        gameObject.SetActive(true);
    }

    public override void HideLine()
    {
        gameObject.SetActive(false);
    }

    public override void DestroyGuideGraphics()
    {
        foreach (PageElementUI p in Points)
        {
            // Deletes from the page that is shown now, so this must run while the graphic's own
            // page is current.
            GuideUI.Instance.CurrentPageDelElement(p);
        }
        Destroy(gameObject);
    }
}
