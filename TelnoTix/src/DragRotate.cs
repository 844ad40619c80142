/*
 * Turns a mouse drag into a rotation angle around the dial's up axis. A press starts a drag only
 * if the mouse ray meets the dial's plane. Each frame, the angle between the previous and current
 * hit points is added, and the running total is reported through OnRotate. Releasing the button
 * ends the drag, clears the controller's drag flag and calls Command.OnAfterRotate once.
 */
using System;
using UnityEngine;

// 铰链控制器的转盘（CompassHead / CompassTail）：按住拖动时绕自身 up 轴报告转过的角度
public class DragRotate : MonoBehaviour
{
    // 从按下起转过的角度（度）
    public event Action<float> OnRotate;

    bool dragging;
    Vector3 lastPoint;
    float angle;

    HingeController Controller
    {
        // Looked up again on every access.
        get { return GetComponentInParent<HingeController>(); }
    }

    void OnMouseDown()
    {
        HandleMouseDown();
    }

    public void HandleMouseDown()
    {
        if (!GetPoint(out lastPoint)) return;
        dragging = true;
        angle = 0;
        Controller.OnDrag = true;
    }

    void Update()
    {
        if (!dragging) return;
        if (!Input.GetMouseButton(0))
        {
            dragging = false;
            Controller.OnDrag = false;
            Command.OnAfterRotate();
            return;
        }
        Vector3 point;
        if (!GetPoint(out point)) return;
        // Measured around transform.up, so the direction of the turn gives the sign; a quarter
        // turn adds 90 degrees in magnitude.
        float delta = Vector3.SignedAngle(lastPoint - transform.position, point - transform.position, transform.up);
        lastPoint = point;
        // No event is raised when the pointer has not moved around the centre.
        if (delta == 0) return;
        angle += delta;
        if (OnRotate != null) OnRotate(angle);
    }

    // 鼠标射线与转盘平面的交点
    bool GetPoint(out Vector3 point)
    {
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        Plane plane = new Plane(transform.up, transform.position);
        float distance;
        point = Vector3.zero;
        // False when the ray is parallel to the plane or the plane lies behind the ray.
        if (!plane.Raycast(ray, out distance)) return false;
        point = ray.GetPoint(distance);
        return true;
    }
}
