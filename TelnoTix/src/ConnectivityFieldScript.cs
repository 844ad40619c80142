/*
 * Models a stud or tube face as a grid of (Width+1)×(Height+1) points, each with a closed flag.
 * Match is the single routine behind the three fit checks and the open-state refresh: it takes the
 * male side, projects each of its connect points onto the female grid and counts those that land
 * on a female connect point. UpdateOpenState clears every flag and lets Match close the points
 * that mesh with the given neighbours, then recounts Activity and IsOpen. The copying Setup gives
 * a probe its own flag array.
 */
using System.Collections.Generic;
using UnityEngine;

// 颗粒面：Width×Height 个 UnitSize 格，点 (x,z) 取 0..Width × 0..Height，原点在角上，局部 +Y 为叠放方向
public class ConnectivityFieldScript : ConnectivityScript
{
    public int Width;
    public int Height;
    public LEGOPrimitiveConnectivityCustom2DField FieldData;
    // 打开的连接点数
    public int Activity;
    // 调试编辑器改了点值
    public bool NodeUpdate;

    bool[] _closed;

    public float RaycastDistance { get; set; }

    public bool IsMale
    {
        get { return FieldData.type % 2 == 0; }
    }

    public Vector3 Center
    {
        // This is the middle of the face only while HalfUnitSize stays half of UnitSize.
        get { return transform.TransformPoint(Width * Global.HalfUnitSize, 0, Height * Global.HalfUnitSize); }
    }

    public void Setup(LEGOPrimitiveConnectivityCustom2DField data)
    {
        FieldData = data;
        Width = data.width;
        Height = data.height;
        // One flag per grid point, indexed row z first: with Width 2 and Height 1 there are 6
        // flags, and point (1,1) is index 1*3+1 = 4.
        _closed = new bool[(Width + 1) * (Height + 1)];
        // With no neighbours every point starts open, so Activity equals the number of connect
        // points.
        UpdateOpenState(new List<ConnectivityFieldScript>());
        SetupCollider(true);
    }

    // MoveState 的探针复制另一个颗粒面
    public void Setup(ConnectivityFieldScript source)
    {
        FieldData = source.FieldData;
        Width = source.Width;
        Height = source.Height;
        // Cloned so that later changes on the probe leave the source's array intact.
        _closed = (bool[])source._closed.Clone();
        Activity = source.Activity;
        IsOpen = source.IsOpen;
        SetupCollider(false);
    }

    void SetupCollider(bool debug)
    {
        // 盒子盖住整个面，向 +Y 高 0.16（颗粒高度）
        SetupCollider(ConnectivityType.Field, IsMale ? 10 : 11,
            new Vector3(Width * Global.HalfUnitSize, 0.08f, Height * Global.HalfUnitSize),
            new Vector3(Width * Global.UnitSize, 0.16f, Height * Global.UnitSize), debug);
    }

    public int GetMatchLayer()
    {
        return Layer ^ 1;
    }

    public bool GetOpenState(int x, int z)
    {
        return !_closed[z * (Width + 1) + x];
    }

    public bool IsConnectPoint(int x, int z)
    {
        return FieldData.GetValue(x, z).V1 == LEGOPrimitiveConnectivityCustom2DField.Point;
    }

    public Vector3 GetPosition(int x, int z)
    {
        return transform.TransformPoint(x * Global.UnitSize, 0, z * Global.UnitSize);
    }

    // 世界坐标落在本面的哪个格点上（须共面、对齐且在面内）
    public bool GetGridPoint(Vector3 world, out int x, out int z)
    {
        // Dividing by UnitSize gives grid steps, so the 0.1 tolerances below are a tenth of a
        // step. Example: local (0.81, 0, 0.39) becomes (2.025, 0, 0.975), rounds to (2, 1) and is
        // accepted when Width ≥ 2 and Height ≥ 1.
        Vector3 p = transform.InverseTransformPoint(world) / Global.UnitSize;
        x = Mathf.RoundToInt(p.x);
        z = Mathf.RoundToInt(p.z);
        return Mathf.Abs(p.y) < 0.1f && Mathf.Abs(p.x - x) < 0.1f && Mathf.Abs(p.z - z) < 0.1f
            && x >= 0 && z >= 0 && x <= Width && z <= Height;
    }

    // 与 others 啮合的点关闭，其余打开
    public void UpdateOpenState(List<ConnectivityFieldScript> others)
    {
        // Clearing first makes the result depend only on the current list, so points held by a
        // neighbour that is no longer passed open again.
        System.Array.Clear(_closed, 0, _closed.Length);
        foreach (var other in others)
        {
            Match(this, other, false, out _, true);
        }
        Activity = 0;
        for (int x = 0; x <= Width; x++)
            for (int z = 0; z <= Height; z++)
                if (IsConnectPoint(x, z) && GetOpenState(x, z)) Activity++;
        IsOpen = Activity > 0;
    }

    // 拖动试探：只算两边都打开的点；颗粒落在堵塞点上返回 -1
    public static float MoveFitCheck(ConnectivityFieldScript a, ConnectivityFieldScript b)
    {
        return Match(a, b, true, out _);
    }

    // 已放好的两个面：啮合点数，只有 1 个点时可绕它转动，pos 为该点
    public static int RotateFitCheck(ConnectivityFieldScript a, ConnectivityFieldScript b, out Vector3 pos)
    {
        return Match(a, b, false, out pos);
    }

    public static int FitCheck(ConnectivityFieldScript a, ConnectivityFieldScript b)
    {
        return Match(a, b, false, out _);
    }

    // 颗粒一侧的每个颗粒对到管孔一侧的格点上计数；close 时关闭 a 上啮合的点
    static int Match(ConnectivityFieldScript a, ConnectivityFieldScript b, bool probe, out Vector3 pos, bool close = false)
    {
        pos = Vector3.zero;
        // A dot below 0.99 means the up axes differ by more than about 8 degrees or point apart,
        // and then nothing meshes.
        if (b == null || a.IsMale == b.IsMale || Vector3.Dot(a.transform.up, b.transform.up) < 0.99f) return 0;
        var male = a.IsMale ? a : b;
        var female = a.IsMale ? b : a;
        int count = 0;
        for (int x = 0; x <= male.Width; x++)
        {
            for (int z = 0; z <= male.Height; z++)
            {
                if (!male.IsConnectPoint(x, z)) continue;
                Vector3 stud = male.GetPosition(x, z);
                if (!female.GetGridPoint(stud, out int fx, out int fz)) continue;
                int v = female.FieldData.GetValue(fx, fz).V1;
                // Only a probe treats a blocked point as a veto; a plain count just skips it.
                if (v == LEGOPrimitiveConnectivityCustom2DField.Blocked && probe) return -1;
                if (v != LEGOPrimitiveConnectivityCustom2DField.Point) continue;
                if (probe && (!male.GetOpenState(x, z) || !female.GetOpenState(fx, fz))) continue;
                count++;
                // Holds the last meshing stud, which RotateFitCheck treats as the pivot when the
                // count is 1.
                pos = stud;
                if (close)
                {
                    // The flag is set on a's own grid, using the coordinates that belong to
                    // whichever side a is.
                    if (a == male) a._closed[z * (a.Width + 1) + x] = true;
                    else a._closed[fz * (a.Width + 1) + fx] = true;
                }
            }
        }
        return count;
    }

    void Update()
    {
        // Clearing the flag here means one edit leads to one recalculation.
        if (NodeUpdate)
        {
            NodeUpdate = false;
            Block.ReCalculateConnectiveActivity();
        }
    }

    // 每个点一个可编辑的数字（ConnectiveFieldNode）
    public override void ShowDebug()
    {
        HideDebug();
        var prefab = Resources.Load("PrefabText_Clone_text");
        for (int x = 0; x <= Width; x++)
        {
            for (int z = 0; z <= Height; z++)
            {
                // One label per grid point, raised 0.02 above the face and laid flat, with a thin
                // collider so it can be picked.
                GameObject label = (GameObject)Instantiate(prefab);
                label.transform.parent = transform;
                label.transform.localPosition = new Vector3(x * Global.UnitSize, 0.02f, z * Global.UnitSize);
                label.transform.localEulerAngles = new Vector3(90f, 0f, 0f);
                label.AddComponent<BoxCollider>().size = new Vector3(0.2f, 0.2f, 0.02f);
                label.AddComponent<ConnectiveFieldNode>().Set(this, FieldData.GetValue(x, z));
            }
        }
    }
}
