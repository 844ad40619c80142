/*
 * Rotates this object about z so that it follows the pointer around the parent's pivot. Each
 * pointer position is converted into a signed angle from local up. The object is turned by the
 * change in that angle since the last event, so it keeps whatever rotation offset it had when the
 * press began.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class RotatePanel : MonoBehaviour, IPointerDownHandler, IDragHandler
{
    RectTransform camPanelrt;

	private Vector2 denominator = Vector2.zero;

    private void Awake()
    {
        camPanelrt = transform.parent.GetComponent<RectTransform>();
    }
    void Start()
    {
    }
    void Update()
    {
    }

    public void OnDrag(PointerEventData eventData)
    {
        Vector2 dragLocalPoint;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(camPanelrt, eventData.position, eventData.pressEventCamera, out dragLocalPoint);

        // Vector2.Angle is unsigned (0–180). Because Cross(up,p).z equals -p.x, points left of the
        // pivot are made negative, which gives a continuous signed angle.
        float ang = Vector2.Angle(Vector2.up, dragLocalPoint);
        if (Vector3.Cross(Vector2.up, dragLocalPoint).z > 0)
        {
            ang = -ang;
        }

        // Example: lastAngle 10 and a new angle of 30 rotate by -20, which is 20° clockwise as the
        // pointer moves clockwise.
        transform.Rotate(new Vector3(0, 0, lastAngle - ang));
        lastAngle = ang;
    }
    float lastAngle = 0;

    public void OnPointerDown(PointerEventData eventData)
    {
        Vector2 downLocalPoint;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(camPanelrt, eventData.position, eventData.pressEventCamera, out downLocalPoint);
        // Seeds lastAngle with the same signed-angle rule used in OnDrag, so the first drag step
        // turns the object only by the pointer's movement since the press.
        lastAngle = Vector2.Angle(Vector2.up, downLocalPoint);
        if (Vector3.Cross(Vector2.up, downLocalPoint).z > 0)
            lastAngle = -lastAngle;
    }
}
