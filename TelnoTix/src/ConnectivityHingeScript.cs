/*
 * Sets up a hinge point whose collider is a box around the pivot, twice as long along the axis as
 * across it, and decides which hinge ends can join.
 */
using UnityEngine;

// 铰链：局部 +Y 为转轴，原点为铰接点
public class ConnectivityHingeScript : ConnectivityScript
{
    public LEGOPrimitiveConnectivityHinge Data;

    // 偶数 type 为母端
    public bool IsHole
    {
        get { return Data.type % 2 == 0; }
    }

    // 只能同向连接
    public bool IsOriented
    {
        get { return Data.oriented != 0; }
    }

    public void Setup(LEGOPrimitiveConnectivityHinge data)
    {
        Data = data;
        SetupCollider(ConnectivityType.Hinge, IsHole ? 15 : 14, Vector3.zero, new Vector3(0.16f, 0.32f, 0.16f));
    }

    public int GetMatchLayer()
    {
        // XOR with 1 pairs layer 14 with layer 15.
        return Layer ^ 1;
    }

    // 同一对 type（2n 与 2n+1）的公母两端；试探放置时对方还须空着
    public bool IsFit(ConnectivityHingeScript other, bool connected)
    {
        // Types 6 and 7 form one pair; 6 and 8 do not, because 6/2 is 3 and 8/2 is 4.
        return other != null && IsHole != other.IsHole && Data.type / 2 == other.Data.type / 2 && (connected || other.IsOpen);
    }
}
