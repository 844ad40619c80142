using UnityEngine;

//页面上的指引框: 控制点为左上角 (RectTopLeft) 和右下角 (RectBottomRigth)
public class GuideFrame : GuideLine
{
    protected override void Draw(Vector2[] points)
    {
        new PdfRectangle { Mask = gameObject, Width = 2 }.Init(points);
    }
}
