/*
 * Draws a guide frame as four PdfArrow lines of thickness Width under Mask, joining the corners
 * derived from the two given opposite corners.
 */
using UnityEngine;

//PDF 页面上的指引框
public class PdfRectangle
{
    public GameObject Mask;
    public float Width;

    //points[0] 左上角, points[1] 右下角
    public void Init(Vector2[] points)
    {
        Vector2 tl = points[0], br = points[1];
        Vector2 tr = new Vector2(br.x, tl.y), bl = new Vector2(tl.x, br.y);
        PdfArrow.Line(Mask.transform, tl, tr, Width);
        PdfArrow.Line(Mask.transform, tr, br, Width);
        PdfArrow.Line(Mask.transform, br, bl, Width);
        PdfArrow.Line(Mask.transform, bl, tl, Width);
    }
}
