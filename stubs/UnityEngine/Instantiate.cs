// Stand-in for the Unity engine (Object.Instantiate): deep copy of a GameObject tree with Unity's serialized-field rules and reference remapping.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly s_Engine = typeof(Object).Assembly;

        public static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? pos, Quaternion? rot)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject go) return CloneGameObject(go, parent, worldSpace, pos, rot, out _);
            if (original is Component c)
            {
                CloneGameObject(c.gameObject, parent, worldSpace, pos, rot, out var map);
                return (Object)map[c];
            }
            var clone = original.ShallowClone();
            clone.m_Destroyed = false;
            clone.name = original.name + "(Clone)";
            return clone;
        }

        static GameObject CloneGameObject(GameObject src, Transform parent, bool worldSpace, Vector3? pos, Quaternion? rot, out Dictionary<object, object> map)
        {
            map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            bool prev = EngineLoop.s_CreatingTemplate;
            EngineLoop.s_CreatingTemplate = true;
            GameObject root;
            try
            {
                root = CloneTree(src, map);
                foreach (var kv in map)
                    if (kv.Key is Component sc && !(sc is Transform)) CopyFields(sc, kv.Value, sc.GetType(), map);
            }
            finally { EngineLoop.s_CreatingTemplate = prev; }
            root.name = src.name + "(Clone)";
            var st = src.transform; var rt = root.transform;
            if (pos.HasValue)
            {
                if (parent != null) rt.SetParent(parent, false);
                rt.rotation = rot ?? Quaternion.identity;
                rt.position = pos.Value;
            }
            else if (parent != null && !worldSpace)
                rt.SetParent(parent, false);
            else
            {
                rt.m_LocalPosition = st.position; rt.m_LocalRotation = st.rotation;
                if (parent != null) rt.SetParent(parent, true);
            }
            if (parent == null || !parent.gameObject.m_IsTemplate)
            {
                EngineLoop.Promote(root);
                if (root.activeInHierarchy) EngineLoop.Activate(root);
            }
            return root;
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var st = src.transform;
            var dst = st is RectTransform ? new GameObject(src.name, typeof(RectTransform)) : new GameObject(src.name);
            dst.tag = src.tag; dst.layer = src.layer; dst.m_ActiveSelf = src.m_ActiveSelf;
            var dt = dst.transform;
            dt.m_LocalPosition = st.m_LocalPosition; dt.m_LocalRotation = st.m_LocalRotation; dt.m_LocalScale = st.m_LocalScale;
            if (st is RectTransform sr && dt is RectTransform dr)
            {
                dr.m_AnchorMin = sr.m_AnchorMin; dr.m_AnchorMax = sr.m_AnchorMax; dr.m_SizeDelta = sr.m_SizeDelta; dr.m_Pivot = sr.m_Pivot;
            }
            map[src] = dst; map[st] = dt;
            foreach (var c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.m_GameObject = dst;
                dst.m_Components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in st.m_Children)
            {
                var cc = CloneTree(child.m_GameObject, map);
                cc.transform.m_Parent = dt;
                dt.m_Children.Add(cc.transform);
            }
            return dst;
        }

        // Copy the serialized fields of src into dst, for every class from 'type' down to (not including) Component / Object.
        internal static void CopyFields(object src, object dst, Type type, Dictionary<object, object> map, int depth = 0)
        {
            for (var t = type; t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                bool engine = t.Assembly == s_Engine;
                foreach (var f in t.GetFields(Fields))
                {
                    if (!IsSerialized(f, engine)) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
                }
            }
        }

        internal static bool IsSerialized(FieldInfo f, bool engine)
        {
            if (f.IsInitOnly || f.IsLiteral || f.IsStatic || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            if (engine) return true;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) return false;
            return IsSerializableType(f.FieldType);
        }

        internal static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsElementType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsElementType(t.GetGenericArguments()[0]);
            if (t.Assembly == s_Engine && t.IsValueType) return true;
            // Unity also copies fields of closed generic [Serializable] types, and abstract or
            // interface-typed fields marked [SerializeReference]. This stub drops them, so in the
            // clone they keep whatever the new instance's constructor gives them.
            if (t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t) || t.IsGenericType) return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }
        static bool IsElementType(Type t) => !t.IsArray && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) && IsSerializableType(t);

        internal static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null) return null;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is decimal) return v;
            if (v is Object uo) return map != null && map.TryGetValue(uo, out var m) ? m : uo;
            if (v is Array arr && t.GetArrayRank() == 1)
            {
                var r = Array.CreateInstance(t.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) r.SetValue(CopyValue(arr.GetValue(i), map, depth + 1), i);
                return r;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) list.Add(CopyValue(e, map, depth + 1));
                return list;
            }
            if (t.Assembly == s_Engine && t.IsValueType) return v;
            if (t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t))
            {
                if (depth > 10) return null;
                object copy = t.IsValueType ? Activator.CreateInstance(t) : New(t);
                CopyFields(v, copy, t, map, depth + 1);
                return copy;
            }
            return v;
        }

        internal static object New(Type t)
        {
            var ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
        }
    }
}
