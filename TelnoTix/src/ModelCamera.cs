/*
 * Orbits the camera around a target each LateUpdate from Yaw, Pitch and Distance. The right mouse
 * button rotates, and the middle button or Shift with the right button pans the target. The scroll
 * wheel and pinch gestures change Distance. Mouse input is skipped while the pointer is over UI,
 * but the pose is still rebuilt every frame.
 */
using UnityEngine;
using UnityEngine.EventSystems;

// 环绕相机：右键旋转，滚轮/双指缩放，中键或 Shift+右键平移
public class ModelCamera : MonoBehaviour
{
    public GameObject Target;
    public float Distance = 40f;
    public float Yaw = 45f;
    public float Pitch = 30f;

    Vector3 lastMousePosition;

    void Awake()
    {
        // Creates an empty target so the orbit always has a centre.
        if (Target == null)
            Target = new GameObject("CameraTarget");
    }

    void Start()
    {
        TouchGestures gestures = FindObjectOfType<TouchGestures>();
        if (gestures != null)
            gestures.CallBackPinchGesture += OnPinch;
        lastMousePosition = Input.mousePosition;
    }

    void OnPinch(Vector3 p)
    {
        // Grid.UIZoom is true only while the pinch reports a nonzero zoom.
        Grid.UIZoom = p.z != 0;
        Zoom(p.z);
    }

    void Zoom(float amount)
    {
        // Example: amount 0.1 with speed 1 gives a factor of 0.99, so 40 becomes 39.6. The result
        // always stays between 2 and 1000.
        Distance = Mathf.Clamp(Distance * (1 - amount * Global.MouseScrollWheelSpeed * 0.1f), 2f, 1000f);
    }

    void LateUpdate()
    {
        // The delta is updated even over UI, so moving off a panel causes no jump.
        Vector3 delta = Input.mousePosition - lastMousePosition;
        lastMousePosition = Input.mousePosition;
        if (EventSystem.current == null || !EventSystem.current.IsPointerOverGameObject())
        {
            bool shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            if (Input.GetMouseButton(2) || shift && Input.GetMouseButton(1))
            {
                // Panning scales with Distance, so a drag covers a similar part of the screen at
                // any zoom.
                Target.transform.position -= (transform.right * delta.x + transform.up * delta.y) * Global.MouseTranslationSpeed * Distance * 0.04f;
            }
            else if (Input.GetMouseButton(1))
            {
                Yaw += delta.x * 0.3f;
                // Pitch is held inside ±89 so the view never passes straight up or down.
                Pitch = Mathf.Clamp(Pitch - delta.y * 0.3f, -89f, 89f);
            }
            Zoom(Input.GetAxis("Mouse ScrollWheel"));
        }
        transform.rotation = Quaternion.Euler(Pitch, Yaw, 0);
        // Placed Distance behind the target along the camera's forward axis.
        transform.position = Target.transform.position - transform.forward * Distance;
    }
}
