/*
 * Gives a block its connection points and answers placement questions about them. Touching finds
 * same-type points of other blocks whose colliders overlap a point, and Engage counts how many of
 * them actually mate. These counts drive the open states, the neighbour lists used by undo, and
 * the connection score of a drag. The pose checks move the whole moving container to a candidate
 * pose, run a test and then restore it, so placements can be tried without leaving the blocks
 * moved.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// 积木的连接点：创建、打开状态、啮合与碰撞检查
public partial class BlockInstance
{
    List<ConnectivityScript> connections = new List<ConnectivityScript>();

    public IEnumerable<ConnectivityScript> Connections
    {
        get { return connections; }
    }

    // 每个连接元素一个子物体，按 LDD 的变换放置：绕 (ax,ay,az) 转 angle 度，再平移 (tx,ty,tz)
    public void CreateConnections(LEGOPrimitive prim)
    {
        // A block with no connectivity data gets no connection points, and each missing list is
        // treated as empty.
        var c = prim.Connectivity;
        if (c == null) return;
        foreach (var d in c.Custom2DField ?? new LEGOPrimitiveConnectivityCustom2DField[0])
            AddConnection<ConnectivityFieldScript>(d.angle, d.ax, d.ay, d.az, d.tx, d.ty, d.tz).Setup(d);
        foreach (var d in c.Axel ?? new LEGOPrimitiveConnectivityAxel[0])
            AddConnection<ConnectivityAxelScript>(d.angle, d.ax, d.ay, d.az, d.tx, d.ty, d.tz).Setup(d);
        foreach (var d in c.Hinge ?? new LEGOPrimitiveConnectivityHinge[0])
            AddConnection<ConnectivityHingeScript>(d.angle, d.ax, d.ay, d.az, d.tx, d.ty, d.tz).Setup(d);
        foreach (var d in c.Ball ?? new LEGOPrimitiveConnectivityBall[0])
            AddConnection<ConnectivityBallScript>(d.angle, d.ax, d.ay, d.az, d.tx, d.ty, d.tz).Setup(d);
        foreach (var d in c.Fixed ?? new LEGOPrimitiveConnectivityFixed[0])
            AddConnection<ConnectivityFixedScript>(d.angle, d.ax, d.ay, d.az, d.tx, d.ty, d.tz).Setup(d);
    }

    T AddConnection<T>(float angle, float ax, float ay, float az, float tx, float ty, float tz) where T : ConnectivityScript
    {
        var go = new GameObject(typeof(T).Name);
        go.transform.SetParent(transform, false);
        // A zero angle gives identity directly, without using the axis.
        go.transform.localRotation = angle == 0 ? Quaternion.identity : Quaternion.AngleAxis(angle, new Vector3(ax, ay, az));
        go.transform.localPosition = new Vector3(tx, ty, tz);
        T script = go.AddComponent<T>();
        // Block links the point back to its owner; Touching uses it to drop points that belong to
        // this block or to no block.
        script.Block = this;
        connections.Add(script);
        return script;
    }

    // 重新计算连接点的打开状态；counts 决定哪些积木上的对方连接点算作占用（默认全部）
    public void ReCalculateConnectiveActivity(Func<BlockInstance, bool> counts = null)
    {
        foreach (var c in connections)
        {
            var others = Touching(c).FindAll(o => counts == null || counts(o.Block));
            var field = c as ConnectivityFieldScript;
            var axle = c as ConnectivityAxelScript;
            if (field != null)
                field.UpdateOpenState(others.ConvertAll(o => (ConnectivityFieldScript)o));
            else if (axle != null)
            {
                // 轴上还有空余长度就仍然打开（一根轴可以穿过几个孔）
                float used = 0;
                // Example: an axle of length 4 through two holes that each overlap it by 1 has
                // used 2 and stays open; overlaps adding up to 4 close it.
                foreach (var o in others)
                    if (Engage(c, o, false) > 0) used += AxleOverlap(axle, (ConnectivityAxelScript)o);
                c.IsOpen = used < axle.Data.length - 0.01f;
            }
            else
                c.IsOpen = !others.Exists(o => Engage(c, o, false) > 0);
        }
    }

    public void DeactiveCloseConnection()
    {
        foreach (var c in connections)
        {
            if (!c.IsOpen) c.SetLayer(true);
        }
    }

    public void ActiveAllConnection()
    {
        foreach (var c in connections) c.SetLayer();
    }

    public void DeactiveAllConnection()
    {
        foreach (var c in connections) c.SetLayer(true);
    }

    // 直接相连的积木（不含同在移动容器里的积木）
    public void GetConnectBlock(List<BlockInstance> result)
    {
        foreach (var c in connections)
        {
            foreach (var o in Touching(c))
            {
                // A partner is listed once, only if it really engages, and never if it shares this
                // block's moving container.
                if (!InGroup(o.Block) && !result.Contains(o.Block) && Engage(c, o, false) > 0)
                    result.Add(o.Block);
            }
        }
    }

    // 移动容器在 pose 时与其它积木是否不重叠
    public bool CheckCollision(Pose pose)
    {
        return AtPose(pose, CheckCollision);
    }

    // 当前位置不低于地面，碰撞盒与第 8 层不重叠；穿在同一根轴上的积木除外
    public bool CheckCollision()
    {
        Transform t = CollisionBox.transform;
        Vector3 center, half = CollisionBoxWorld(out center);
        // Lowest point of the rotated box: each axis contributes its y component times its half
        // size. Example: an unrotated box with centre y 1 and half height 0.5 has its bottom at
        // 0.5.
        float bottom = center.y - Mathf.Abs(t.right.y) * half.x - Mathf.Abs(t.up.y) * half.y - Mathf.Abs(t.forward.y) * half.z;
        if (bottom < Creator.Instance.GroundLevel) return false;

        // Blocks threaded on one of this block's axles are collected so that their overlap with
        // this box is allowed.
        var axled = new List<BlockInstance>();
        foreach (var c in connections)
        {
            if (c.Type != ConnectivityType.Axel) continue;
            foreach (var o in Touching(c))
                if (Engage(c, o, false) > 0) axled.Add(o.Block);
        }
        // Any collider on layer 8 that overlaps the box counts as a collision, unless it belongs
        // to this block or to an axled block.
        foreach (var col in Physics.OverlapBox(center, half, t.rotation, 1 << 8))
        {
            var other = col.GetComponentInParent<BlockInstance>();
            if (other != null && other != this && !axled.Contains(other)) return false;
        }
        return true;
    }

    public bool CheckMovingStudCollision(Pose pose)
    {
        return AtPose(pose, CheckRotatingStudCollision);
    }

    // 颗粒插进别的积木本体、而那里没有管孔承接，或别的积木的颗粒插进本体：false
    public bool CheckRotatingStudCollision()
    {
        foreach (var c in connections)
        {
            var field = c as ConnectivityFieldScript;
            if (field == null || !field.IsMale) continue;
            foreach (var stud in Studs(field))
            {
                // The probe sits 0.08 along the field's up direction from each stud and uses a
                // tiny box, so it only hits what lies at the stud's tip.
                var tip = stud + field.transform.up * 0.08f;
                foreach (var col in Physics.OverlapBox(tip, new Vector3(0.01f, 0.01f, 0.01f), Quaternion.identity, 1 << 8))
                {
                    var other = col.GetComponentInParent<BlockInstance>();
                    if (other != null && other != this && !other.Receives(stud, field.transform.up)) return false;
                }
            }
        }

        Transform t = CollisionBox.transform;
        Vector3 center, half = CollisionBoxWorld(out center);
        foreach (var col in Physics.OverlapBox(center, half, t.rotation, 1 << 10))
        {
            var field = col.GetComponent<ConnectivityFieldScript>();
            if (field == null || field.Block == this) continue;
            foreach (var stud in Studs(field))
            {
                // The other block's stud tip is taken into this box's local frame, where the
                // inside test is a per-axis comparison against half the size.
                Vector3 p = t.InverseTransformPoint(stud + field.transform.up * 0.08f) - CollisionBox.center;
                Vector3 h = CollisionBox.size * 0.5f;
                if (Mathf.Abs(p.x) < h.x && Mathf.Abs(p.y) < h.y && Mathf.Abs(p.z) < h.z && !Receives(stud, field.transform.up)) return false;
            }
        }
        return true;
    }

    // 移动容器在 pose 时啮合的连接点数，<0 为冲突；同时写入 pose 的连接信息（Hash 按相连的积木，
    // IsNearest：连到鼠标所指的连接点）和各连接点的 Comfortable
    public int CheckConnection(Pose pose)
    {
        return AtPose(pose, () =>
        {
            // 鼠标射线穿过的连接点（10-17、26、27 层）
            var underCursor = new List<Collider>();
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            foreach (var hit in Physics.RaycastAll(ray, Mathf.Infinity, 0x3FC00 | 3 << 26))
                underCursor.Add(hit.collider);

            var partners = new List<BlockInstance>();
            int total = 0;
            foreach (var c in connections)
            {
                if (!c.IsOpen) continue;
                int count = 0;
                foreach (var o in Touching(c))
                {
                    if (InGroup(o.Block)) continue;
                    int n = Engage(c, o, true);
                    // A single conflicting pair rejects the whole pose with -1 at once, discarding
                    // the counts gathered so far.
                    if (n < 0) return -1;
                    if (n == 0) continue;
                    count += n;
                    // ConnectionCount grows by one per engaged partner point, while total sums the
                    // engaged counts of those points.
                    pose.ConnectionCount++;
                    if (!partners.Contains(o.Block))
                    {
                        partners.Add(o.Block);
                        // Each distinct partner adds its InstanceID times 7919 exactly once, so
                        // poses touching the same set of blocks get the same hash in any order.
                        pose.ConnectionHash += o.Block.InstanceID * 7919;
                    }
                    // The pose counts as nearest when the collider of an engaged partner point is
                    // among the mouse ray's hits.
                    if (underCursor.Contains(o.GetComponent<Collider>())) pose.IsNearest = true;
                    pose.DebugInfo += string.Format("{0}#{1}-{2}#{3} {4}:{5} ", name, InstanceID, o.Block.name, o.Block.InstanceID, c.Type, n);
                }
                if (count > 0) c.Comfortable = count;
                total += count;
            }
            return total;
        });
    }

    // 碰撞盒的世界中心，返回世界半尺寸
    Vector3 CollisionBoxWorld(out Vector3 center)
    {
        Transform t = CollisionBox.transform;
        center = t.TransformPoint(CollisionBox.center);
        // lossyScale turns the local box size into world half extents, and center is the box
        // centre moved into world space.
        return Vector3.Scale(CollisionBox.size, t.lossyScale) * 0.5f;
    }

    // 把移动容器临时放到 pose 上做检查
    T AtPose<T>(Pose pose, Func<T> check)
    {
        // A block in a moving container is tested by moving the container, so all grouped blocks
        // move together; a free block moves itself.
        Transform mover = transform.parent != null ? transform.parent : transform;
        Vector3 position = mover.position;
        Quaternion rotation = mover.rotation;
        mover.SetPositionAndRotation(pose.Position, pose.Rotation);
        T result = check();
        mover.SetPositionAndRotation(position, rotation);
        return result;
    }

    // 同在一个移动容器里
    bool InGroup(BlockInstance other)
    {
        return transform.parent != null && other.transform.parent == transform.parent;
    }

    static IEnumerable<Vector3> Studs(ConnectivityFieldScript field)
    {
        // Grid points run from 0 to Width and from 0 to Height inclusive, so a 2 by 2 field tests
        // 9 points and yields those that are connect points.
        for (int x = 0; x <= field.Width; x++)
            for (int z = 0; z <= field.Height; z++)
                if (field.IsConnectPoint(x, z)) yield return field.GetPosition(x, z);
    }

    // 本积木在 stud 处有管孔承接朝 up 的颗粒
    bool Receives(Vector3 stud, Vector3 up)
    {
        foreach (var c in connections)
        {
            var field = c as ConnectivityFieldScript;
            // The receiving field must face the way the stud points (dot above 0.99) and have a
            // connect point at the stud's grid cell.
            if (field != null && !field.IsMale && Vector3.Dot(field.transform.up, up) > 0.99f
                && field.GetGridPoint(stud, out int x, out int z) && field.IsConnectPoint(x, z)) return true;
        }
        return false;
    }

    // 其它积木上与 c 相对一侧、碰撞体相交的同类连接点
    List<ConnectivityScript> Touching(ConnectivityScript c)
    {
        Transform t = c.transform;
        Collider[] hits;
        var field = c as ConnectivityFieldScript;
        var axle = c as ConnectivityAxelScript;
        if (field != null)
        {
            Vector3 half = new Vector3(field.Width * Global.HalfUnitSize, 0, field.Height * Global.HalfUnitSize);
            // The box spans the field's full width and height from its local origin, raised 0.08
            // and flat in y, and is searched only on the layer returned by field.GetMatchLayer.
            hits = Physics.OverlapBox(t.TransformPoint(half.x, 0.08f, half.z), half, t.rotation, 1 << field.GetMatchLayer());
        }
        else if (axle != null)
        {
            float half = axle.Data.length * 0.5f;
            // A zero-width box runs along the axle from its origin up to its length along its
            // local up.
            hits = Physics.OverlapBox(t.TransformPoint(0, half, 0), new Vector3(0, half, 0), t.rotation, 1 << axle.GetMatchLayer());
        }
        else
        {
            hits = Physics.OverlapBox(t.position, Vector3.zero, Quaternion.identity, 1 << MatchLayer(c));
        }

        var list = new List<ConnectivityScript>();
        foreach (var col in hits)
        {
            var o = col.GetComponent<ConnectivityScript>();
            if (o != null && o.Type == c.Type && o.Block != null && o.Block != this) list.Add(o);
        }
        return list;
    }

    static int MatchLayer(ConnectivityScript c)
    {
        if (c is ConnectivityBallScript) return ((ConnectivityBallScript)c).GetMatchLayer();
        if (c is ConnectivityHingeScript) return ((ConnectivityHingeScript)c).GetMatchLayer();
        return ((ConnectivityFixedScript)c).GetMatchLayer();
    }

    // 两段同轴时在轴向上的重叠长度，不同轴为 0
    static float AxleOverlap(ConnectivityAxelScript axle, ConnectivityAxelScript other)
    {
        Transform a = axle.transform, b = other.transform;
        Vector3 d = b.position - a.position;
        // Axles that do not share a common axis, or whose origins are more than 0.05 apart
        // sideways, overlap by 0.
        if (!Helper.IsCommonAxis(a.up, b.up) || Vector3.Cross(d, a.up).magnitude > 0.05f) return 0;
        float s = Vector3.Dot(d, a.up), e = s + Vector3.Dot(b.up, a.up) * other.Data.length;
        // s and e are the other axle's end points measured along this axle, and their interval is
        // clipped to 0..length. Example: length 4, s 3 in the same direction with length 2 gives e
        // 5 and overlap 1; pointing the other way gives e 1 and overlap 2.
        return Mathf.Max(0, Mathf.Min(Mathf.Max(s, e), axle.Data.length) - Mathf.Max(Mathf.Min(s, e), 0));
    }

    // c 与 o 在当前位置啮合的点数；probe 为拖动试探（颗粒面只算打开的点，冲突返回 -1）
    static int Engage(ConnectivityScript c, ConnectivityScript o, bool probe)
    {
        Transform a = c.transform, b = o.transform;
        // Hinge, fixed and ball points must lie within 0.05 of each other; fields and axles use
        // their own tests.
        bool sameSpot = Vector3.Distance(a.position, b.position) < 0.05f;
        switch (c.Type)
        {
            case ConnectivityType.Field:
                var field = (ConnectivityFieldScript)c;
                return probe ? (int)ConnectivityFieldScript.MoveFitCheck(field, (ConnectivityFieldScript)o) : ConnectivityFieldScript.FitCheck(field, (ConnectivityFieldScript)o);
            case ConnectivityType.Axel:
                var axle = (ConnectivityAxelScript)c;
                return axle.IsFit((ConnectivityAxelScript)o, !probe) && AxleOverlap(axle, (ConnectivityAxelScript)o) > 0.01f ? 1 : 0;
            case ConnectivityType.Hinge:
                var hinge = (ConnectivityHingeScript)c;
                float dot = Vector3.Dot(a.up, b.up);
                // && binds before ||, so once position and fit pass, equal directions always
                // count, and opposite directions count only for a hinge that is not oriented.
                return sameSpot && hinge.IsFit((ConnectivityHingeScript)o, !probe) && (dot > 0.99f || dot < -0.99f && !hinge.IsOriented) ? 1 : 0;
            case ConnectivityType.Fixed:
                return sameSpot && ((ConnectivityFixedScript)c).IsFit((ConnectivityFixedScript)o) && Vector3.Dot(a.up, b.up) > 0.99f ? 1 : 0;
            default:
                return sameSpot && ((ConnectivityBallScript)c).IsFit((ConnectivityBallScript)o) ? 1 : 0;
        }
    }
}
