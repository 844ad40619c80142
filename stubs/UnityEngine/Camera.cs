// Stand-in for the Unity engine (UnityEngine.Camera): projection between world, viewport and screen for perspective and orthographic cameras; Render draws nothing.
using System;
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        float m_Aspect = -1f;
        Rect m_Rect = new Rect(0, 0, 1, 1);

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.192156866f, 0.3019608f, 0.4745098f, 0f);
        public RenderTexture targetTexture { get; set; }
        public int cullingMask { get; set; } = -1;
        public float depth { get; set; }
        public bool allowMSAA { get; set; } = true;

        public static Camera main => EngineLoop.s_Cameras.FirstOrDefault(c => !c.m_Destroyed && c.enabled && c.gameObject.activeInHierarchy && c.CompareTag("MainCamera"));

        public Rect rect
        {
            get => m_Rect;
            set => m_Rect = Rect.MinMaxRect(Mathf.Clamp01(value.xMin), Mathf.Clamp01(value.yMin), Mathf.Clamp01(value.xMax), Mathf.Clamp01(value.yMax));
        }
        Vector2 TargetSize() => targetTexture != null ? new Vector2(targetTexture.width, targetTexture.height) : new Vector2(Screen.width, Screen.height);
        public Rect pixelRect
        {
            get { var s = TargetSize(); return new Rect(m_Rect.x * s.x, m_Rect.y * s.y, m_Rect.width * s.x, m_Rect.height * s.y); }
            set { var s = TargetSize(); rect = new Rect(value.x / s.x, value.y / s.y, value.width / s.x, value.height / s.y); }
        }
        public float aspect
        {
            get { if (m_Aspect > 0f) return m_Aspect; var r = pixelRect; return r.height > 0f ? r.width / r.height : 1f; }
            set => m_Aspect = value;
        }

        /// <summary>
        /// Unity renders the camera on the spot into targetTexture or the screen, but this stub's
        /// call returns at once and leaves targetTexture untouched.
        /// </summary>
        public void Render() { }

        // Camera-local coordinates of the viewport point (x, y) at view depth z.
        Vector3 ViewportToLocal(Vector3 v, float z)
        {
            float nx = 2f * v.x - 1f, ny = 2f * v.y - 1f;
            if (orthographic) return new Vector3(nx * orthographicSize * aspect, ny * orthographicSize, z);
            float th = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector3(nx * th * aspect * z, ny * th * z, z);
        }
        Vector3 ScreenToViewport(Vector3 p)
        {
            var r = pixelRect;
            return new Vector3((p.x - r.x) / r.width, (p.y - r.y) / r.height, p.z);
        }
        Vector3 ViewportToScreen(Vector3 v)
        {
            var r = pixelRect;
            return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
        }

        public Ray ViewportPointToRay(Vector3 position)
        {
            var t = transform;
            Vector3 near = ViewportToLocal(position, nearClipPlane);
            Vector3 origin = t.position + t.rotation * near;
            Vector3 dir = orthographic ? t.forward : t.rotation * (near / nearClipPlane);
            return new Ray(origin, dir);
        }
        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewport(position));

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var t = transform;
            Vector3 l = Quaternion.Inverse(t.rotation) * (position - t.position);
            float nx, ny;
            if (orthographic) { nx = l.x / (orthographicSize * aspect); ny = l.y / orthographicSize; }
            else
            {
                float th = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
                nx = l.x / (l.z * th * aspect); ny = l.y / (l.z * th);
            }
            return new Vector3((nx + 1f) * 0.5f, (ny + 1f) * 0.5f, l.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreen(WorldToViewportPoint(position));
    }
}
