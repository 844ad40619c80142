// Stand-in for the Unity engine (UnityEngine.Resources, TextAsset): assets loaded from files under EngineLoop.ResourcesRoot, prefabs from plain JSON descriptions.
//
// Prefab description: <ResourcesRoot>/<path>.prefab.json, loaded by Resources.Load("<path>") as a GameObject template
// (kept outside the scene: not found by Find/FindObjectsOfType, gets no messages; Instantiate copies it into the scene).
// {
//   "name": "BlockInstance", "tag": "Untagged", "layer": 8, "active": true,
//   "position": [0,0,0], "rotation": [0,0,0] (Euler degrees), "scale": [1,1,1],       (local pose, all optional)
//   "rect": { "anchorMin": [x,y], "anchorMax": [x,y], "sizeDelta": [w,h], "pivot": [x,y] },  (optional: makes a RectTransform)
//   "components": [ { "type": "BoxCollider", "enabled": true, "fields": { "size": [1,1,1] } },
//                   { "type": "BlockInstance", "fields": { "Foo": 3, "Base": {"ref": "Base"} } } ],
//   "children": [ { ...same shape... } ]
// }
// "type": a type name, looked up first in UnityEngine, UnityEngine.UI, UnityEngine.EventSystems, then in every loaded
// assembly by full or simple name. "fields": members set by name (a field of any access or a property with a setter).
// Values: number, bool, string; enum by name ("A, B" for flags) or number; [x,y] Vector2; [x,y,z] Vector3;
// [x,y,z,w] Vector4; Quaternion as [ex,ey,ez] Euler degrees (or [x,y,z,w]); Color as [r,g,b(,a)] in 0..1 or "#RRGGBB(AA)";
// Color32 as [r,g,b(,a)] in 0..255; Rect as [x,y,w,h];
// {"ref": "Child/Path"} → the object at that path below the prefab root ("" = the root): a GameObject, its Transform,
//   or its component of the member's type;
// {"resource": "path"} → Resources.Load(path, member type);
// {"new": "RenderTexture", "args": [256, 256, 24]} → a new object of that type built with those constructor arguments;
// a JSON array for an array or List<T> member; a JSON object of members for a [Serializable] class or struct.
//
// Material description (optional): <path>.mat.json → { "shader": "Standard", "color": [r,g,b,a],
//   "colors": {"_EmissionColor": [..]}, "floats": {"_Glossiness": 0.5}, "textures": {"_MainTex": "resource/path"} }.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        byte[] m_Bytes;
        string m_Text;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Text = text ?? ""; m_Bytes = Encoding.UTF8.GetBytes(m_Text); name = ""; }
        internal TextAsset(byte[] bytes, string name)
        {
            m_Bytes = bytes; this.name = name;
            using var r = new StreamReader(new MemoryStream(bytes), Encoding.UTF8, true);
            m_Text = r.ReadToEnd();
        }
        public string text => m_Text;
        public byte[] bytes => (byte[])m_Bytes.Clone();
        public override string ToString() => m_Text;
    }

    public sealed class Resources
    {
        static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();
        internal static readonly List<GameObject> s_Templates = new List<GameObject>();
        static readonly string[] s_TextExt = { ".txt", ".csv", ".xml", ".json", ".bytes", ".html", ".htm", ".yaml" };
        static readonly string[] s_ImageExt = { ".png", ".jpg", ".jpeg" };

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (string.IsNullOrEmpty(path)) return null;
            var type = systemTypeInstance ?? typeof(Object);
            path = path.Replace('\\', '/').Trim('/');
            lock (s_Cache) return LoadAsset(path, type);
        }

        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            var list = new List<Object>(EngineLoop.FindObjects(type, true, false));
            foreach (var root in s_Templates)
                foreach (var g in root.SelfAndDescendants(true))
                {
                    if (type.IsInstanceOfType(g)) list.Add(g);
                    list.AddRange(g.m_Components.Where(type.IsInstanceOfType));
                }
            lock (s_Cache)
                foreach (var a in s_Cache.Values.Distinct())
                    if (type.IsInstanceOfType(a) && !(a is GameObject) && !list.Contains(a)) list.Add(a);
            // typed array, as Unity's, so that callers may cast it to T[]
            var typed = (Object[])Array.CreateInstance(type, list.Count);
            list.CopyTo(typed);
            return typed;
        }
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => FindObjectsOfTypeAll(typeof(T)).Cast<T>().ToArray();
        internal static void ClearCache() { lock (s_Cache) { s_Cache.Clear(); s_Templates.Clear(); } }

        static string FindFile(string path, string ext)
        {
            string full = Path.Combine(EngineLoop.ResourcesRoot, path + ext);
            if (File.Exists(full)) return full;
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir))
            {
                // case-insensitive walk of the folders
                string cur = EngineLoop.ResourcesRoot;
                foreach (var part in Path.GetDirectoryName(path + ext).Replace('\\', '/').Split('/', StringSplitOptions.RemoveEmptyEntries))
                {
                    if (!Directory.Exists(cur)) return null;
                    cur = Directory.GetDirectories(cur).FirstOrDefault(d => string.Equals(Path.GetFileName(d), part, StringComparison.OrdinalIgnoreCase));
                    if (cur == null) return null;
                }
                dir = cur;
            }
            if (!Directory.Exists(dir)) return null;
            string fileName = Path.GetFileName(full);
            return Directory.GetFiles(dir).FirstOrDefault(f => string.Equals(Path.GetFileName(f), fileName, StringComparison.OrdinalIgnoreCase));
        }

        // One asset object per file and kind, as Unity returns the same asset for the same path.
        static Object Cached(string file, string kind, Func<Object> make)
        {
            string key = file + "|" + kind;
            if (s_Cache.TryGetValue(key, out var a) && !Object.IsNull(a)) return a;
            a = make();
            if (a != null) s_Cache[key] = a;
            return a;
        }

        static Object LoadAsset(string path, Type type)
        {
            string f;
            if (type.IsAssignableFrom(typeof(GameObject)) && (f = FindFile(path, ".prefab.json")) != null)
                return Cached(f, "prefab", () =>
                {
                    try { return PrefabLoader.Load(File.ReadAllText(f)); }
                    catch (Exception ex) { Debug.LogError("Failed to load prefab '" + path + "': " + ex.Message); return null; }
                });
            if (type.IsAssignableFrom(typeof(Texture2D)) || type == typeof(Sprite))
                foreach (var ext in s_ImageExt)
                    if ((f = FindFile(path, ext)) != null)
                    {
                        var file = f;
                        var tex = (Texture2D)Cached(file, "texture", () =>
                        {
                            var t = new Texture2D(2, 2) { name = Path.GetFileNameWithoutExtension(file) };
                            if (!t.LoadImage(File.ReadAllBytes(file))) Debug.LogWarning("Resources.Load: could not decode image '" + file + "'");
                            return t;
                        });
                        if (type != typeof(Sprite)) return tex;
                        // Any image found gives a sprite covering the whole texture, with a
                        // centred pivot and 100 pixels per unit; in Unity, loading a Sprite from a
                        // texture that was not imported as a sprite returns null.
                        return Cached(file, "sprite", () => Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f)));
                    }
            if (type.IsAssignableFrom(typeof(TextAsset)))
                foreach (var ext in s_TextExt)
                    if ((f = FindFile(path, ext)) != null)
                    {
                        var file = f;
                        return Cached(file, "text", () => new TextAsset(File.ReadAllBytes(file), Path.GetFileNameWithoutExtension(file)));
                    }
            if (type.IsAssignableFrom(typeof(Material)) && (f = FindFile(path, ".mat.json")) != null)
                return Cached(f, "material", () => LoadMaterial(File.ReadAllText(f), Path.GetFileName(path)));
            return null;
        }

        static Material LoadMaterial(string json, string name)
        {
            using var doc = JsonDocument.Parse(json);
            var r = doc.RootElement;
            var m = new Material(Shader.Find(r.TryGetProperty("shader", out var sh) ? sh.GetString() : "Standard")) { name = name };
            if (r.TryGetProperty("color", out var c)) m.color = (Color)PrefabLoader.Convert(c, typeof(Color), null);
            if (r.TryGetProperty("colors", out var cs)) foreach (var p in cs.EnumerateObject()) m.SetColor(p.Name, (Color)PrefabLoader.Convert(p.Value, typeof(Color), null));
            if (r.TryGetProperty("floats", out var fs)) foreach (var p in fs.EnumerateObject()) m.SetFloat(p.Name, p.Value.GetSingle());
            if (r.TryGetProperty("textures", out var ts)) foreach (var p in ts.EnumerateObject()) m.SetTexture(p.Name, Load<Texture2D>(p.Value.GetString()));
            return m;
        }
    }

    internal static class PrefabLoader
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();

        public static GameObject Load(string json)
        {
            using var doc = JsonDocument.Parse(json, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
            bool prev = EngineLoop.s_CreatingTemplate;
            EngineLoop.s_CreatingTemplate = true;
            try
            {
                var pending = new List<(Component c, JsonElement fields)>();
                var root = Build(doc.RootElement, null, pending);
                var ctx = root;
                foreach (var (c, fields) in pending)
                    foreach (var p in fields.EnumerateObject()) SetMember(c, p.Name, p.Value, ctx);
                Resources.s_Templates.Add(root);
                return root;
            }
            finally { EngineLoop.s_CreatingTemplate = prev; }
        }

        static GameObject Build(JsonElement e, Transform parent, List<(Component, JsonElement)> pending)
        {
            string name = e.TryGetProperty("name", out var n) ? n.GetString() : "GameObject";
            bool rect = e.TryGetProperty("rect", out var rectEl);
            var go = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            if (e.TryGetProperty("tag", out var tag)) go.tag = tag.GetString();
            if (e.TryGetProperty("layer", out var layer)) go.layer = layer.ValueKind == JsonValueKind.String ? LayerMask.NameToLayer(layer.GetString()) : layer.GetInt32();
            if (e.TryGetProperty("active", out var act)) go.m_ActiveSelf = act.GetBoolean();
            var t = go.transform;
            if (parent != null) { t.m_Parent = parent; parent.m_Children.Add(t); }
            if (e.TryGetProperty("position", out var pos)) t.m_LocalPosition = (Vector3)Convert(pos, typeof(Vector3), null);
            if (e.TryGetProperty("rotation", out var rot)) t.m_LocalRotation = (Quaternion)Convert(rot, typeof(Quaternion), null);
            if (e.TryGetProperty("scale", out var sc)) t.m_LocalScale = (Vector3)Convert(sc, typeof(Vector3), null);
            if (rect && t is RectTransform rt)
                foreach (var p in rectEl.EnumerateObject()) SetMember(rt, p.Name, p.Value, null);
            if (e.TryGetProperty("components", out var comps))
                foreach (var ce in comps.EnumerateArray())
                {
                    string typeName = ce.GetProperty("type").GetString();
                    var type = ResolveType(typeName);
                    if (type == null || !typeof(Component).IsAssignableFrom(type)) { Debug.LogError("Prefab: unknown component type '" + typeName + "'"); continue; }
                    var c = go.AddComponent(type);
                    if (c == null) continue;
                    if (ce.TryGetProperty("enabled", out var en)) SetMember(c, "enabled", en, null);
                    if (ce.TryGetProperty("fields", out var fields)) pending.Add((c, fields));
                }
            if (e.TryGetProperty("children", out var children))
                foreach (var ch in children.EnumerateArray()) Build(ch, t, pending);
            return go;
        }

        internal static Type ResolveType(string name)
        {
            lock (s_Types)
            {
                if (s_Types.TryGetValue(name, out var cached)) return cached;
                var engine = typeof(Object).Assembly;
                Type t = engine.GetType("UnityEngine." + name) ?? engine.GetType("UnityEngine.UI." + name) ?? engine.GetType("UnityEngine.EventSystems." + name) ?? engine.GetType(name);
                if (t == null)
                {
                    t = FindInLoaded(name);
                    if (t == null)
                    {
                        // the program's assembly may not be loaded yet: load the assemblies beside the binaries
                        var loaded = new HashSet<string>(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name), StringComparer.OrdinalIgnoreCase);
                        foreach (var dll in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
                            if (!loaded.Contains(Path.GetFileNameWithoutExtension(dll)))
                                try { Assembly.LoadFrom(dll); } catch (Exception) { }
                        t = FindInLoaded(name);
                    }
                }
                s_Types[name] = t;
                return t;
            }
        }

        static Type FindInLoaded(string name)
        {
            var asms = AppDomain.CurrentDomain.GetAssemblies();
            var t = asms.Select(a => a.GetType(name, false)).FirstOrDefault(x => x != null);
            if (t != null) return t;
            foreach (var a in asms)
            {
                Type[] types;
                try { types = a.GetTypes(); } catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(x => x != null).ToArray(); }
                t = types.FirstOrDefault(x => x.Name == name && typeof(Component).IsAssignableFrom(x)) ?? types.FirstOrDefault(x => x.Name == name);
                if (t != null) return t;
            }
            return null;
        }

        static void SetMember(object target, string name, JsonElement value, GameObject root)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var p = t.GetProperty(name, Members | BindingFlags.DeclaredOnly);
                if (p != null && p.CanWrite && p.GetIndexParameters().Length == 0)
                {
                    p.SetValue(target, Convert(value, p.PropertyType, root));
                    return;
                }
                var f = t.GetField(name, Members | BindingFlags.DeclaredOnly);
                if (f != null && !f.IsLiteral)
                {
                    f.SetValue(target, Convert(value, f.FieldType, root));
                    return;
                }
            }
            Debug.LogWarning("Prefab: " + target.GetType().Name + " has no member '" + name + "'");
        }

        static float F(JsonElement e, int i) => e[i].GetSingle();

        internal static object Convert(JsonElement e, Type type, GameObject root)
        {
            if (e.ValueKind == JsonValueKind.Null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (e.ValueKind == JsonValueKind.Object)
            {
                if (e.TryGetProperty("ref", out var r)) return Ref(root, r.GetString(), type);
                if (e.TryGetProperty("resource", out var res)) return Resources.Load(res.GetString(), type);
                if (e.TryGetProperty("new", out var nw))
                {
                    var nt = ResolveType(nw.GetString()) ?? throw new ArgumentException("unknown type " + nw.GetString());
                    var args = e.TryGetProperty("args", out var a) ? a.EnumerateArray().ToArray() : new JsonElement[0];
                    var ctor = nt.GetConstructors(Members).First(c => c.GetParameters().Length == args.Length);
                    var ps = ctor.GetParameters();
                    return ctor.Invoke(args.Select((x, i) => Convert(x, ps[i].ParameterType, root)).ToArray());
                }
                object obj = type.IsValueType ? Activator.CreateInstance(type) : Cloner.New(type);
                foreach (var p in e.EnumerateObject()) SetMember(obj, p.Name, p.Value, root);
                return obj;
            }
            if (type == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
            if (type == typeof(bool)) return e.ValueKind == JsonValueKind.String ? bool.Parse(e.GetString()) : e.GetBoolean();
            if (type.IsEnum) return e.ValueKind == JsonValueKind.String ? Enum.Parse(type, e.GetString(), true) : Enum.ToObject(type, e.GetInt64());
            if (type.IsPrimitive || type == typeof(decimal))
                return System.Convert.ChangeType(e.ValueKind == JsonValueKind.String ? e.GetString() : (object)e.GetDouble(), type, CultureInfo.InvariantCulture);
            if (type == typeof(Vector2)) return new Vector2(F(e, 0), F(e, 1));
            if (type == typeof(Vector3)) return new Vector3(F(e, 0), F(e, 1), e.GetArrayLength() > 2 ? F(e, 2) : 0f);
            if (type == typeof(Vector4)) return new Vector4(F(e, 0), F(e, 1), F(e, 2), F(e, 3));
            if (type == typeof(Quaternion)) return e.GetArrayLength() == 4 ? new Quaternion(F(e, 0), F(e, 1), F(e, 2), F(e, 3)) : Quaternion.Euler(F(e, 0), F(e, 1), F(e, 2));
            if (type == typeof(Rect)) return new Rect(F(e, 0), F(e, 1), F(e, 2), F(e, 3));
            if (type == typeof(Color))
            {
                if (e.ValueKind == JsonValueKind.String)
                {
                    string h = e.GetString().TrimStart('#');
                    byte B(int i) => byte.Parse(h.Substring(i, 2), NumberStyles.HexNumber);
                    return (Color)new Color32(B(0), B(2), B(4), h.Length >= 8 ? B(6) : (byte)255);
                }
                return new Color(F(e, 0), F(e, 1), F(e, 2), e.GetArrayLength() > 3 ? F(e, 3) : 1f);
            }
            if (type == typeof(Color32)) return new Color32(e[0].GetByte(), e[1].GetByte(), e[2].GetByte(), e.GetArrayLength() > 3 ? e[3].GetByte() : (byte)255);
            if (type.IsArray)
            {
                var items = e.EnumerateArray().ToArray();
                var arr = Array.CreateInstance(type.GetElementType(), items.Length);
                for (int i = 0; i < items.Length; i++) arr.SetValue(Convert(items[i], type.GetElementType(), root), i);
                return arr;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var x in e.EnumerateArray()) list.Add(Convert(x, type.GetGenericArguments()[0], root));
                return list;
            }
            if (type == typeof(object)) return e.ValueKind == JsonValueKind.String ? e.GetString() : (object)e.GetDouble();
            throw new ArgumentException("cannot read a " + type.Name + " from " + e.GetRawText());
        }

        static object Ref(GameObject root, string path, Type type)
        {
            if (root == null) return null;
            var t = string.IsNullOrEmpty(path) || path == "." ? root.transform : root.transform.Find(path);
            if (t == null) { Debug.LogWarning("Prefab: no object at '" + path + "'"); return null; }
            if (type.IsAssignableFrom(typeof(GameObject))) return t.gameObject;
            if (typeof(Component).IsAssignableFrom(type)) return t.gameObject.GetComponent(type);
            return null;
        }
    }
}
