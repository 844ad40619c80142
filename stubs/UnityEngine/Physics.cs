// Stand-in for the Unity engine (UnityEngine.Physics, colliders, Rigidbody, joints, LayerMask): exact queries against oriented BoxColliders; bodies and joints only keep their settings.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit
    {
        internal Collider m_Collider;
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider => m_Collider;
        public Transform transform => m_Collider?.transform;
    }

    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;
        public static bool queriesHitTriggers { get; set; } = true;
        const float Eps = 1e-5f;

        internal struct Obb
        {
            public Vector3 c, h; public Vector3 a0, a1, a2;
            public Vector3 Axis(int i) => i == 0 ? a0 : i == 1 ? a1 : a2;
            public Obb(Vector3 center, Vector3 half, Quaternion rot)
            {
                c = center; h = new Vector3(Math.Abs(half.x), Math.Abs(half.y), Math.Abs(half.z));
                a0 = rot * Vector3.right; a1 = rot * Vector3.up; a2 = rot * Vector3.forward;
            }
            public float Radius(Vector3 l) => h.x * Math.Abs(Vector3.Dot(a0, l)) + h.y * Math.Abs(Vector3.Dot(a1, l)) + h.z * Math.Abs(Vector3.Dot(a2, l));
            public Vector3 ClosestPoint(Vector3 p)
            {
                Vector3 d = p - c, r = c;
                for (int i = 0; i < 3; i++)
                {
                    var ax = Axis(i);
                    r += ax * Mathf.Clamp(Vector3.Dot(d, ax), -h[i], h[i]);
                }
                return r;
            }
        }

        /// <summary>
        /// Only BoxCollider instances are ever tested, so no query here can hit any other collider
        /// shape, whereas Unity's queries cover every collider type.
        /// </summary>
        static IEnumerable<BoxCollider> Colliders(int layerMask)
        {
            foreach (var b in EngineLoop.s_BoxColliders.ToArray())
            {
                var g = b.m_GameObject;
                if (b.m_Destroyed || !b.enabled || ((1 << g.layer) & layerMask) == 0 || (b.isTrigger && !queriesHitTriggers) || !g.activeInHierarchy) continue;
                yield return b;
            }
        }

        static IEnumerable<Vector3> SatAxes(Obb a, Obb b)
        {
            for (int i = 0; i < 3; i++) yield return a.Axis(i);
            for (int i = 0; i < 3; i++) yield return b.Axis(i);
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                {
                    var x = Vector3.Cross(a.Axis(i), b.Axis(j));
                    float m = x.magnitude;
                    if (m > 1e-4f) yield return x / m;
                }
        }

        static bool Overlaps(Obb a, Obb b)
        {
            Vector3 d = b.c - a.c;
            foreach (var l in SatAxes(a, b))
                if (Math.Abs(Vector3.Dot(d, l)) > a.Radius(l) + b.Radius(l) + Eps) return false;
            return true;
        }

        // Ray against box: entry distance and normal; false when missed or when the origin is inside.
        static bool RayBox(Vector3 o, Vector3 d, Obb b, out float t, out Vector3 n)
        {
            t = 0f; n = Vector3.zero;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            Vector3 rel = o - b.c;
            for (int i = 0; i < 3; i++)
            {
                var ax = b.Axis(i);
                float oi = Vector3.Dot(rel, ax), di = Vector3.Dot(d, ax), hi = b.h[i];
                if (Math.Abs(di) < 1e-12f)
                {
                    if (Math.Abs(oi) > hi) return false;
                    continue;
                }
                float t1 = (-hi - oi) / di, t2 = (hi - oi) / di;
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tmin) { tmin = t1; n = di > 0 ? -ax : ax; }
                if (t2 < tmax) tmax = t2;
                if (tmin > tmax) return false;
            }
            if (tmin < 0f) return false;
            t = tmin;
            return true;
        }

        // Box swept along unit direction d against box b: first contact distance by the separating-axis theorem.
        static bool SweepBox(Obb a, Vector3 d, Obb b, out float t, out Vector3 n)
        {
            t = 0f; n = Vector3.zero;
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            Vector3 rel = b.c - a.c;
            foreach (var l in SatAxes(a, b))
            {
                float s0 = Vector3.Dot(rel, l), r = a.Radius(l) + b.Radius(l), v = Vector3.Dot(d, l);
                if (Math.Abs(v) < 1e-9f)
                {
                    if (Math.Abs(s0) > r) return false;
                    continue;
                }
                float t1 = (s0 - r) / v, t2 = (s0 + r) / v;
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > enter) { enter = t1; n = v > 0 ? -l : l; }
                if (t2 < exit) exit = t2;
                if (enter > exit) return false;
            }
            if (enter <= 0f) return false;
            t = enter;
            return true;
        }

        static RaycastHit MakeHit(BoxCollider c, Vector3 point, Vector3 normal, float distance) =>
            new RaycastHit { m_Collider = c, point = point, normal = normal, distance = distance };

        static List<RaycastHit> RayHits(Ray ray, float maxDistance, int layerMask)
        {
            var list = new List<RaycastHit>();
            foreach (var c in Colliders(layerMask))
                if (RayBox(ray.origin, ray.direction, c.WorldBox(), out float t, out Vector3 n) && t <= maxDistance)
                    list.Add(MakeHit(c, ray.GetPoint(t), n, t));
            list.Sort((x, y) => x.distance.CompareTo(y.distance));
            return list;
        }

        /// <summary>
        /// Every query in this stub ignores its QueryTriggerInteraction argument, and only
        /// queriesHitTriggers decides whether trigger colliders are hit; in Unity, passing Ignore
        /// or Collide overrides that global setting for the call.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var hits = RayHits(ray, maxDistance, layerMask);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }
        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Raycast(ray, out _, maxDistance, layerMask);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Raycast(new Ray(origin, direction), out _, maxDistance, layerMask);
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => RayHits(ray, maxDistance, layerMask).ToArray();
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => RaycastAll(new Ray(origin, direction), maxDistance, layerMask);

        static List<RaycastHit> BoxHits(Vector3 center, Vector3 halfExtents, Vector3 direction, Quaternion orientation, float maxDistance, int layerMask)
        {
            var list = new List<RaycastHit>();
            Vector3 d = direction.normalized;
            if (d == Vector3.zero) return list;
            var a = new Obb(center, halfExtents, orientation);
            foreach (var c in Colliders(layerMask))
            {
                var b = c.WorldBox();
                if (!SweepBox(a, d, b, out float t, out Vector3 n) || t > maxDistance) continue;
                list.Add(MakeHit(c, b.ClosestPoint(center + d * t), n, t));
            }
            list.Sort((x, y) => x.distance.CompareTo(y.distance));
            return list;
        }

        public static bool BoxCast(Vector3 center, Vector3 halfExtents, Vector3 direction, out RaycastHit hitInfo, Quaternion orientation, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var hits = BoxHits(center, halfExtents, direction, orientation, maxDistance, layerMask);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }
        public static bool BoxCast(Vector3 center, Vector3 halfExtents, Vector3 direction, out RaycastHit hitInfo) => BoxCast(center, halfExtents, direction, out hitInfo, Quaternion.identity);
        public static bool BoxCast(Vector3 center, Vector3 halfExtents, Vector3 direction, Quaternion orientation, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => BoxCast(center, halfExtents, direction, out _, orientation, maxDistance, layerMask);
        public static bool BoxCast(Vector3 center, Vector3 halfExtents, Vector3 direction) => BoxCast(center, halfExtents, direction, out _, Quaternion.identity);
        public static int BoxCastNonAlloc(Vector3 center, Vector3 halfExtents, Vector3 direction, RaycastHit[] results, Quaternion orientation, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var hits = BoxHits(center, halfExtents, direction, orientation, maxDistance, layerMask);
            int n = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = hits[i];
            return n;
        }

        static List<Collider> BoxOverlaps(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask)
        {
            var a = new Obb(center, halfExtents, orientation);
            var list = new List<Collider>();
            foreach (var c in Colliders(layerMask)) if (Overlaps(a, c.WorldBox())) list.Add(c);
            return list;
        }
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation = default, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => BoxOverlaps(center, halfExtents, Norm(orientation), layerMask).ToArray();

        static List<Collider> SphereOverlaps(Vector3 position, float radius, int layerMask)
        {
            var list = new List<Collider>();
            foreach (var c in Colliders(layerMask))
                if ((c.WorldBox().ClosestPoint(position) - position).magnitude <= radius + Eps) list.Add(c);
            return list;
        }
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Fill(SphereOverlaps(position, radius, layerMask), results);

        static Quaternion Norm(Quaternion q) => q.x == 0 && q.y == 0 && q.z == 0 && q.w == 0 ? Quaternion.identity : q;
        static int Fill(List<Collider> found, Collider[] results)
        {
            int n = Math.Min(found.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = found[i];
            return n;
        }
    }

    public class Collider : Component
    {
        bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (var t = transform; t != null; t = t.m_Parent)
                    foreach (var c in t.m_GameObject.m_Components) if (c is Rigidbody r) return r;
                return null;
            }
        }
        internal virtual Physics.Obb WorldBox() => new Physics.Obb(transform.position, Vector3.zero, transform.rotation);
        public Bounds bounds
        {
            get
            {
                var b = WorldBox();
                var e = new Vector3(b.Radius(Vector3.right), b.Radius(Vector3.up), b.Radius(Vector3.forward));
                return new Bounds(b.c, e * 2f);
            }
        }
        public Vector3 ClosestPoint(Vector3 position) => WorldBox().ClosestPoint(position);
    }

    public class BoxCollider : Collider
    {
        Vector3 m_Center = Vector3.zero, m_Size = Vector3.one;
        public Vector3 center { get => m_Center; set => m_Center = value; }
        public Vector3 size { get => m_Size; set => m_Size = value; }
        internal override Physics.Obb WorldBox()
        {
            var t = transform;
            return new Physics.Obb(t.TransformPoint(m_Center), Vector3.Scale(m_Size, t.lossyScale) * 0.5f, t.rotation);
        }
    }

    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
    public enum CollisionDetectionMode { Discrete = 0, Continuous = 1, ContinuousDynamic = 2, ContinuousSpeculative = 3 }
    public enum RigidbodyInterpolation { None = 0, Interpolate = 1, Extrapolate = 2 }

    public class Rigidbody : Component
    {
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        /// <summary>
        /// The setter writes the transform at once, while Unity moves the body and updates the
        /// transform only after the next physics step.
        /// </summary>
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        /// <summary>
        /// Both reset methods have empty bodies here, whereas Unity recomputes the center of mass
        /// and inertia tensor from the attached colliders.
        /// </summary>
        public void ResetCenterOfMass() { }
        public void ResetInertiaTensor() { }
        /// <summary>
        /// The body is empty, so the force has no effect here; Unity applies it as force and torque
        /// at the given point during the next physics step.
        /// </summary>
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force) { }
    }

    public class Joint : Component
    {
        public Rigidbody connectedBody { get; set; }
        public bool autoConfigureConnectedAnchor { get; set; } = true;
        public bool enableCollision { get; set; }
        public bool enablePreprocessing { get; set; } = true;
        public float breakForce { get; set; } = Mathf.Infinity;
        public float breakTorque { get; set; } = Mathf.Infinity;
        public Vector3 anchor { get; set; }
        public Vector3 axis { get; set; } = Vector3.right;
    }
    public class FixedJoint : Joint { }
    public class HingeJoint : Joint { }

    public struct LayerMask
    {
        int m_Mask;
        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask m) => m.m_Mask;
        public static implicit operator LayerMask(int i) => new LayerMask { m_Mask = i };
        static readonly string[] s_Names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        /// <summary>
        /// Only the built-in layer names in s_Names resolve here, and any user-defined layer name
        /// returns -1; Unity also returns the indices of layers named in the project's tag and
        /// layer settings.
        /// </summary>
        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < s_Names.Length; i++) if (s_Names[i].Length > 0 && s_Names[i] == layerName) return i;
            return -1;
        }
    }
}
