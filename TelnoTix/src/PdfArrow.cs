/*
 * Draws an arrow as black UI lines under Mask: a shaft from start to end and two barbs at the end.
 */
using UnityEngine;
using UnityEngine.UI;

//PDF 页面上的指引箭头
public class PdfArrow
{
    public GameObject Mask;
    public float Width;

    //从 points[0] 指向 points[1]
    public void Init(Vector2[] points)
    {
        Vector2 a = points[0], b = points[1];
        Line(Mask.transform, a, b, Width);
        //箭头: 终点两侧各一条短线
        Vector3 back = (a - b).normalized * Width * 3;
        Line(Mask.transform, b, b + (Vector2)(Quaternion.Euler(0, 0, 30) * back), Width);
        Line(Mask.transform, b, b + (Vector2)(Quaternion.Euler(0, 0, -30) * back), Width);
    }

    //在 parent 下画 a 到 b 的线段 (拉长并旋转的 Image)
    public static void Line(Transform parent, Vector2 a, Vector2 b, float width)
    {
        GameObject go = new GameObject("Line", typeof(RectTransform)) { layer = 5 };
        Image img = go.AddComponent<Image>();
        img.color = Color.black;
        // The lines ignore raycasts, so they do not block clicks on the control points.
        img.raycastTarget = false;
        RectTransform rt = go.transform as RectTransform;
        rt.SetParent(parent, false);
        Vector2 d = b - a;
        rt.sizeDelta = new Vector2(d.magnitude, width);
        // The line's length runs along its local x, centred at the midpoint and turned by the
        // segment's angle.
        rt.localPosition = (a + b) / 2;
        rt.localRotation = Quaternion.Euler(0, 0, Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg);
    }
}
