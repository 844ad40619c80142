/*
 * Turns a two-finger pinch into a callback that carries the change in finger distance, but only in
 * touch mode. Update records the starting distance when the second finger lands. It then calls
 * CallBackPinchGesture each frame with GetPinchDistance in the z component, and sends a zero
 * vector when either finger lifts. Any frame with more than one touch also calls Finish on
 * Creator.Instance.SelectionBox.
 */
using UnityEngine;

public class TouchGestures : MonoBehaviour {
    Vector2 _touch1Pos = Vector2.zero;
    Vector2 _touch2Pos = Vector2.zero;
    float _distance;
    float _prevDistance;

    public delegate void PinchGestureRecognizer(Vector3 p);

    private bool istouchmove;

    /// <summary>
    /// When no callback is assigned, pinches are still tracked but nothing is notified.
    /// </summary>
    public PinchGestureRecognizer CallBackPinchGesture;

    // Use this for initialization
    void Start() {
    }

    // Update is called once per frame
    private void Update() {
        if (Global.TouchMode) {
            if (Input.touchCount == 1) //1点触摸屏幕时
            {
            }

            //2点触摸屏幕时
            if (Input.touchCount == 2) {
                // Resetting _distance when the second finger begins keeps the first delta from
                // being measured against an earlier pinch.
                if (Input.GetTouch(1).phase == TouchPhase.Began) {
                    istouchmove = true;
                    _touch1Pos = Input.touches[0].position;
                    _touch2Pos = Input.touches[1].position;
                    _distance = Vector2.Distance(_touch1Pos, _touch2Pos);
                }

                if (istouchmove) {
                    if (CallBackPinchGesture != null) {
                        CallBackPinchGesture(new Vector3(0, 0,
                            GetPinchDistance()));
                    }
                }

                // A lift is handled in the same frame as that frame's pinch callback, so listeners
                // receive the last delta followed by zero.
                if (Input.GetTouch(0).phase == TouchPhase.Ended ||
                    Input.GetTouch(1).phase == TouchPhase.Ended) {
                    istouchmove = false;
                    _touch1Pos = Vector3.zero;
                    _touch2Pos = Vector3.zero;
                    if (CallBackPinchGesture != null) {
                        CallBackPinchGesture(new Vector3(0, 0, 0));
                    }
                }
            }

            if (Input.touchCount > 1) {
                Creator.Instance.SelectionBox.Finish();
            }
        }
    }

    /// <summary>
    /// 获取touch的距离
    /// </summary>
    /// <returns></returns>
    public float GetPinchDistance() {
        // Reads Input.touches[1], so it must only be called while two or more touches exist.
        _touch1Pos = Input.touches[0].position;
        _touch2Pos = Input.touches[1].position;

        _prevDistance = Vector2.Distance(_touch1Pos, _touch2Pos);
        // The new distance becomes the baseline, so each call returns only the change since the
        // previous call, divided by 100; fingers moving from 300 to 350 pixels apart give 0.5, and
        // fingers closing give a negative value.
        float fingerDist = (_prevDistance - _distance) / 100;
        _distance = _prevDistance;
        return fingerDist;
    }
}
