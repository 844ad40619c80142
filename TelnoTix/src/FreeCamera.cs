/*
 * Fly camera. Set copies a camera's pose and splits it into yaw and pitch. Each frame, holding the
 * right button turns the view, and the movement keys move the camera along its right and forward
 * axes at Speed units per second.
 */
using UnityEngine;
using UnityEngine.EventSystems;

// 自由相机：WASD/方向键移动，右键环视
public class FreeCamera : MonoBehaviour
{
    public float Speed = 20f;
    float yaw, pitch;
    Vector3 lastMousePosition;

    // 记录相机当前的位置与朝向作为起点
    public void Set(Camera cam)
    {
        transform.SetPositionAndRotation(cam.transform.position, cam.transform.rotation);
        Vector3 euler = cam.transform.eulerAngles;
        yaw = euler.y;
        // Euler angles come back in 0..360, so 350 becomes -10 and the ±89 clamp works.
        pitch = euler.x > 180 ? euler.x - 360 : euler.x;
        lastMousePosition = Input.mousePosition;
    }

    void Update()
    {
        Vector3 delta = Input.mousePosition - lastMousePosition;
        // Updated before the UI check, so the delta does not build up while the pointer is over
        // UI.
        lastMousePosition = Input.mousePosition;
        if (EventSystem.current != null && EventSystem.current.IsPointerOverGameObject())
            return;
        if (Input.GetMouseButton(1))
        {
            // Turns 0.3 degrees per pixel of mouse movement.
            yaw += delta.x * 0.3f;
            pitch = Mathf.Clamp(pitch - delta.y * 0.3f, -89f, 89f);
            transform.rotation = Quaternion.Euler(pitch, yaw, 0);
        }
        // Each axis is -1, 0 or 1, and opposite keys cancel out.
        float x = (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow) ? 1 : 0) - (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow) ? 1 : 0);
        float z = (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow) ? 1 : 0) - (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow) ? 1 : 0);
        transform.position += (transform.right * x + transform.forward * z) * Speed * Time.deltaTime;
    }
}
