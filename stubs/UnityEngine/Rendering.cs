// Stand-in for the Unity engine (renderers, materials, meshes, lights, render and quality settings, sprites, fonts, audio, cursor): plain objects that keep what is set; nothing is drawn or played.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            lock (s_Shaders)
            {
                // Any non-empty name gives a shader here, made on first request and then reused
                // for that name; Unity's Shader.Find returns null for a shader it does not know.
                if (!s_Shaders.TryGetValue(name, out var s)) s_Shaders[name] = s = new Shader { name = name };
                return s;
            }
        }
    }

    public class Material : Object
    {
        Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
        Dictionary<string, float> m_Floats = new Dictionary<string, float>();

        public Material(Shader shader) { this.shader = shader; name = ""; }
        public Material(Material source)
        {
            shader = source.shader; name = source.name;
            m_Colors = new Dictionary<string, Color>(source.m_Colors);
            m_Textures = new Dictionary<string, Texture>(source.m_Textures);
            m_Floats = new Dictionary<string, float>(source.m_Floats);
        }
        internal override Object ShallowClone() => new Material(this);

        public Shader shader { get; set; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public void SetColor(string n, Color c) => m_Colors[n] = c;
        public Color GetColor(string n) => m_Colors.TryGetValue(n, out var c) ? c : (n == "_Color" ? Color.white : Color.clear);
        public void SetTexture(string n, Texture t) => m_Textures[n] = t;
        public Texture GetTexture(string n) => m_Textures.TryGetValue(n, out var t) ? t : null;
        public void SetFloat(string n, float v) => m_Floats[n] = v;
        public float GetFloat(string n) => m_Floats.TryGetValue(n, out var v) ? v : 0f;
        /// <summary>
        /// Empty body: the scale is dropped and cannot be read back, whereas Unity stores the
        /// texture scale on the material.
        /// </summary>
        public void SetTextureScale(string n, Vector2 s) { }
    }

    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        Color[] m_Colors = new Color[0];
        List<(int[] indices, MeshTopology topology)> m_SubMeshes = new List<(int[], MeshTopology)> { (new int[0], MeshTopology.Triangles) };
        Bounds m_Bounds;

        public Mesh() { name = ""; }
        internal override Object ShallowClone()
        {
            var m = (Mesh)base.ShallowClone();
            m.m_SubMeshes = m_SubMeshes.Select(s => ((int[])s.indices.Clone(), s.topology)).ToList();
            return m;
        }

        public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set => m_Vertices = (Vector3[])(value ?? new Vector3[0]).Clone(); }
        public Color[] colors { get => (Color[])m_Colors.Clone(); set => m_Colors = (Color[])(value ?? new Color[0]).Clone(); }
        public int[] triangles
        {
            get => m_SubMeshes.Where(s => s.topology == MeshTopology.Triangles).SelectMany(s => s.indices).ToArray();
            set { m_SubMeshes = new List<(int[], MeshTopology)> { ((int[])(value ?? new int[0]).Clone(), MeshTopology.Triangles) }; RecalculateBounds(); }
        }
        public int subMeshCount
        {
            get => m_SubMeshes.Count;
            set { while (m_SubMeshes.Count < value) m_SubMeshes.Add((new int[0], MeshTopology.Triangles)); if (value >= 0 && value < m_SubMeshes.Count) m_SubMeshes.RemoveRange(value, m_SubMeshes.Count - value); }
        }
        public Bounds bounds { get => m_Bounds; set => m_Bounds = value; }

        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            if (submesh >= m_SubMeshes.Count) subMeshCount = submesh + 1;
            m_SubMeshes[submesh] = ((int[])indices.Clone(), topology);
            RecalculateBounds();
        }
        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { m_Bounds = new Bounds(); return; }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (var v in m_Vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            m_Bounds = new Bounds((min + max) * 0.5f, max - min);
        }
        /// <summary>
        /// Empty body: no normals are computed or kept, unlike Unity, which recalculates them from
        /// the triangles and vertices.
        /// </summary>
        public void RecalculateNormals() { }
        /// <summary>
        /// Empty body: nothing is uploaded, and markNoLongerReadable is ignored, so the mesh data
        /// stays readable; in Unity a true argument makes the mesh data no longer readable.
        /// </summary>
        public void UploadMeshData(bool markNoLongerReadable) { }
        public void Clear() => Clear(true);
        public void Clear(bool keepVertexLayout)
        {
            m_Vertices = new Vector3[0]; m_Colors = new Color[0];
            m_SubMeshes = new List<(int[], MeshTopology)> { (new int[0], MeshTopology.Triangles) };
            m_Bounds = new Bounds();
        }
    }

    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        bool m_InstancedMaterial;
        public bool enabled { get; set; } = true;
        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; m_InstancedMaterial = false; }
        }
        public Material[] sharedMaterials { get => (Material[])m_Materials.Clone(); set => m_Materials = (Material[])(value ?? new Material[0]).Clone(); }
        public Material material
        {
            get
            {
                if (m_Materials.Length == 0 || m_Materials[0] == null) return null;
                if (!m_InstancedMaterial)
                {
                    var m = new Material(m_Materials[0]);
                    m.name = m_Materials[0].name + " (Instance)";
                    m_Materials[0] = m; m_InstancedMaterial = true;
                }
                return m_Materials[0];
            }
            set { sharedMaterial = value; m_InstancedMaterial = true; }
        }
        /// <summary>
        /// Only copies of the shared materials are returned and set, with no per-renderer
        /// instances; Unity's materials getter instantiates every material the way the material
        /// getter above does for the first one.
        /// </summary>
        public Material[] materials { get => sharedMaterials; set => sharedMaterials = value; }
        public Bounds bounds
        {
            get
            {
                var t = transform;
                var mesh = GetComponent<MeshFilter>()?.sharedMesh;
                if (mesh == null) return new Bounds(t.position, Vector3.zero);
                var mb = mesh.bounds; var m = t.localToWorldMatrix;
                var b = new Bounds(m.MultiplyPoint3x4(mb.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    var e = mb.extents;
                    var corner = mb.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
                    b.Encapsulate(m.MultiplyPoint3x4(corner));
                }
                return b;
            }
        }
    }
    public class MeshRenderer : Renderer { }

    public sealed class MeshFilter : Component
    {
        Mesh m_Mesh;
        bool m_Instanced;
        public Mesh sharedMesh { get => m_Mesh; set { m_Mesh = value; m_Instanced = false; } }
        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null) { m_Mesh = new Mesh(); m_Instanced = true; }
                else if (!m_Instanced) { m_Mesh = (Mesh)m_Mesh.ShallowClone(); m_Instanced = true; }
                return m_Mesh;
            }
            set { m_Mesh = value; m_Instanced = true; }
        }
    }

    public class LineRenderer : Renderer
    {
        Vector3[] m_Positions = new Vector3[2];
        public int positionCount { get => m_Positions.Length; set => Array.Resize(ref m_Positions, Math.Max(0, value)); }
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public bool useWorldSpace { get; set; } = true;
        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Length) { Debug.LogError("LineRenderer.SetPosition index out of bounds!"); return; }
            m_Positions[index] = position;
        }
        public Vector3 GetPosition(int index) => index >= 0 && index < m_Positions.Length ? m_Positions[index] : Vector3.zero;
        public void SetPositions(Vector3[] positions) { for (int i = 0; i < positions.Length && i < m_Positions.Length; i++) m_Positions[i] = positions[i]; }
    }

    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "Hello World";
        public Color color { get; set; } = Color.white;
        public int fontSize { get; set; }
    }

    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3, Rectangle = 3, Disc = 4 }
    public sealed class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
        public Color color { get; set; } = Color.white;
        public LightType type { get; set; } = LightType.Point;
    }

    public sealed class RenderSettings : Object
    {
        public static Material skybox { get; set; }
    }

    public sealed class QualitySettings : Object
    {
        internal static string[] s_Names = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        public static string[] names => (string[])s_Names.Clone();
        /// <summary>
        /// Empty body: the index is ignored and no quality level changes, whereas Unity switches to
        /// the given level.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) { }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : "" };
    }

    public sealed class Font : Object
    {
        public Font() { name = ""; }
        public Font(string name) { this.name = name; }
    }
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }
    public enum HorizontalWrapMode { Wrap = 0, Overflow = 1 }

    public sealed class TextGenerator { }

    public sealed class AudioClip : Object
    {
        public float length { get; internal set; }
    }
    public sealed class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        /// <summary>
        /// Nothing is played and volumeScale is ignored; the clip is only recorded in
        /// EngineLoop.LastPlayedClip, while Unity plays the clip once at the scaled volume.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale) { if (clip == null) return; EngineLoop.LastPlayedClip = clip; }
    }

    public enum CursorMode { Auto = 0, ForceSoftware = 1 }
    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        /// <summary>
        /// Empty body: the texture, hotspot and mode are ignored and the cursor image does not
        /// change, unlike Unity, which sets the cursor.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }
}
