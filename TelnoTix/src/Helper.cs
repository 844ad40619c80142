/*
 * Small math helpers for tolerance comparisons, debug crosshairs, grid snapping and axis tests. A
 * separate Structile.Helper with the same class name resets a transform's local values.
 */
using UnityEngine;

public static class Helper
{
    /// <summary>
    /// This is an absolute tolerance, and the test is strict: values exactly 0.001 apart do not
    /// count as equal.
    /// </summary>
    const float Tolerance = 0.001f;

    public static bool Equal(Vector3 a, Vector3 b)
    {
        return Equal(a.x, b.x) && Equal(a.y, b.y) && Equal(a.z, b.z);
    }

    public static bool Equal(float a, float b)
    {
        return Mathf.Abs(a - b) < Tolerance;
    }

    public static void DebugDrawPoint(Vector3 pos, Color color, float size, float duration)
    {
        // Each arm reaches size × 0.01 from the point, so size 10 draws arms 0.1 to each side.
        float h = size * 0.01f;
        Debug.DrawLine(pos - Vector3.right * h, pos + Vector3.right * h, color, duration);
        Debug.DrawLine(pos - Vector3.up * h, pos + Vector3.up * h, color, duration);
        Debug.DrawLine(pos - Vector3.forward * h, pos + Vector3.forward * h, color, duration);
    }

    /// <summary>
    /// 把 source 的世界位置和旋转复制给 target
    /// </summary>
    public static void CopyFrom(Transform target, Transform source)
    {
        target.SetPositionAndRotation(source.position, source.rotation);
    }

    /// <summary>
    /// 弧度，输入限制在 [-1, 1]
    /// </summary>
    public static float Acos(float x)
    {
        // The clamp stops values such as a dot product of 1.0000001, caused by float drift, from
        // turning into NaN.
        return Mathf.Acos(Mathf.Clamp(x, -1f, 1f));
    }

    /// <summary>
    /// 最近的 k * step + offset
    /// </summary>
    public static float AlignRound(float value, float step, float offset = 0)
    {
        // Example: AlignRound(0.7, 0.32, 0.1) gives 0.6 / 0.32 = 1.875, which rounds to 2, so the
        // result is 0.64 + 0.1 = 0.74.
        return Mathf.Round((value - offset) / step) * step + offset;
    }

    public static float AlignFloor(float value, float step, float offset)
    {
        // Floors toward negative infinity: AlignFloor(-0.1, 0.32, 0) gives -1 × 0.32 = -0.32.
        return Mathf.Floor((value - offset) / step) * step + offset;
    }

    /// <summary>
    /// 两个方向平行或反向平行
    /// </summary>
    public static bool IsCommonAxis(Vector3 a, Vector3 b)
    {
        // A zero vector normalizes to zero, so the dot product is 0 and the result is false.
        return Mathf.Abs(Vector3.Dot(a.normalized, b.normalized)) > 1f - Tolerance;
    }

    public static Vector3 BottomCenter(Bounds b)
    {
        return new Vector3(b.center.x, b.min.y, b.center.z);
    }
}

namespace Structile
{
    public static class Helper
    {
        public static void Reset(Transform t)
        {
            // Resets local values only, so the world pose still follows the parent.
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
        }
    }
}
