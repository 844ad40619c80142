/*
 * Sets up a fixed, non-rotating joint with a small cube collider at its origin, and pairs it with
 * the opposite end of the same type pair.
 */
using UnityEngine;

// 固定连接点（不能转动）：原点为连接点，局部 +Y 为插入方向
public class ConnectivityFixedScript : ConnectivityScript
{
    public LEGOPrimitiveConnectivityFixed Data;

    // 偶数 type 为孔
    public bool IsHole
    {
        get { return Data.type % 2 == 0; }
    }

    public void Setup(LEGOPrimitiveConnectivityFixed data)
    {
        Data = data;
        SetupCollider(ConnectivityType.Fixed, IsHole ? 17 : 16, Vector3.zero, new Vector3(0.16f, 0.16f, 0.16f));
    }

    public int GetMatchLayer()
    {
        return Layer ^ 1;
    }

    // 同一对 type（2n 与 2n+1）的公母两端
    public bool IsFit(ConnectivityFixedScript other)
    {
        // Integer division groups types in pairs, so 4 and 5 both give 2 and can join when one is
        // a hole and the other is not.
        return other != null && IsHole != other.IsHole && Data.type / 2 == other.Data.type / 2;
    }
}
