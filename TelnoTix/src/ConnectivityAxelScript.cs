/*
 * Sets up the collider for an axle or an axle hole from its data, and decides whether two such
 * points can join.
 */
using UnityEngine;

// 轴 / 轴孔：原点在一端，沿局部 +Y 长 Data.length
public class ConnectivityAxelScript : ConnectivityScript
{
    public LEGOPrimitiveConnectivityAxel Data;

    // 偶数 type 为孔
    public bool IsHole
    {
        get { return Data.type % 2 == 0; }
    }

    public void Setup(LEGOPrimitiveConnectivityAxel data)
    {
        Data = data;
        // The box is centred at half the length, so it runs from the origin to the far end along
        // +Y.
        SetupCollider(ConnectivityType.Axel, IsHole ? 13 : 12,
            new Vector3(0, data.length * 0.5f, 0), new Vector3(0.4f, data.length, 0.4f));
    }

    public int GetMatchLayer()
    {
        // XOR with 1 pairs the two layers, so 12 yields 13 and 13 yields 12.
        return Layer ^ 1;
    }

    // 轴配孔；试探放置时（connected 为 false）对方还须空着
    public bool IsFit(ConnectivityAxelScript other, bool connected = false)
    {
        return other != null && IsHole != other.IsHole && (connected || other.IsOpen);
    }
}
