// Stand-in for the Unity engine (the player loop): the host drives frames, input, scenes and quitting through EngineLoop; Time lives here too.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        enum Phase { None, Start, FixedUpdate, Update, Coroutines, LateUpdate, GUI, EndOfFrame, Cleanup }

        internal static readonly List<GameObject> s_Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Camera> s_Cameras = new List<Camera>();
        internal static readonly List<BoxCollider> s_BoxColliders = new List<BoxCollider>();
        internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        internal static readonly List<AsyncOperation> s_AsyncOps = new List<AsyncOperation>();
        internal static readonly List<Action> s_EndOfFrameActions = new List<Action>();
        internal static bool s_CreatingTemplate;
        static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        static readonly List<(Object obj, float time)> s_PendingDestroy = new List<(Object, float)>();
        static readonly Dictionary<int, (string name, Action build)> s_Scenes = new Dictionary<int, (string, Action)>();
        static int? s_PendingScene;
        static bool s_LoadingScene;
        static Phase s_Phase;
        internal static Scene s_ActiveScene = new Scene(-1, "");

        sealed class InvokeEntry { public MonoBehaviour owner; public string name; public float time; public float repeat; public int frame; }

        public static float DeltaTime { get; set; } = 1f / 60f;
        public static bool InFrame => s_Phase != Phase.None;
        public static bool PointerOverUI { get; set; }
        public static bool QuitRequested { get; internal set; }
        public static bool WebRequestsPending => s_AsyncOps.Exists(op => op is Networking.UnityWebRequestAsyncOperation && !op.isDone);
        public static string DataPath { get; set; } = (AppContext.BaseDirectory.TrimEnd('/', '\\') + "/Data/Assets").Replace('\\', '/');
        public static string ResourcesRoot { get; set; } = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources");
        public static string PlayerPrefsPath { get; set; } = System.IO.Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.json");
        public static string ProductName { get; set; } = "TelnoTix";
        public static Action<string> LogSink { get; set; }
        public static AudioClip LastPlayedClip { get; internal set; }

        // ---- host API ----
        public static void Reset()
        {
            foreach (var g in s_Objects) { g.m_Destroyed = true; foreach (var c in g.m_Components) c.m_Destroyed = true; }
            s_Objects.Clear(); s_Behaviours.Clear(); s_Cameras.Clear(); s_BoxColliders.Clear(); s_Coroutines.Clear(); s_AsyncOps.Clear();
            s_EndOfFrameActions.Clear(); s_Invokes.Clear(); s_PendingDestroy.Clear();
            s_PendingScene = null; s_LoadingScene = false; s_Phase = Phase.None; s_CreatingTemplate = false;
            s_ActiveScene = new Scene(-1, "");
            Time.Reset();
            Input.Reset();
            PointerOverUI = false; QuitRequested = false;
            EventSystem.s_Current = null;
            Canvas.s_Canvases.Clear();
            RenderTexture.active = null;
            LastPlayedClip = null;
            Resources.ClearCache();
            Networking.UnityWebRequest.s_HostAddresses.Clear();
        }

        public static void RegisterScene(int buildIndex, string name, Action build) => s_Scenes[buildIndex] = (name, build);
        public static void LoadSceneNow(int buildIndex) { s_PendingScene = buildIndex; PerformSceneLoads(); }

        public static void SetMousePosition(Vector3 p) => Input.s_MousePosition = p;
        public static void SetMouseButton(int button, bool down) { if (button >= 0 && button < 7) Input.s_Mouse[button] = down; }
        public static void SetKey(KeyCode key, bool down) { if (down) Input.s_Keys.Add(key); else Input.s_Keys.Remove(key); }
        public static void SetAxis(string axis, float value) => Input.s_PendingAxes[axis] = value;
        public static void MapHost(string host, string address) => Networking.UnityWebRequest.s_HostAddresses[host] = address;
        public static bool CoroutinesRunning => s_Coroutines.Exists(c => !c.m_Done);
        public static void SetScreenSize(int width, int height) { Screen.s_Width = width; Screen.s_Height = height; }
        public static void SetQualityNames(params string[] names) => QualitySettings.s_Names = names;
        public static void AddPersistentListener(UnityEngine.Events.UnityEventBase evt, Object target, string methodName, Object argument = null) => evt.AddPersistent(target, methodName, argument);
        public static GameObject SendPointerEvent(GameObject target, EventTriggerType kind, PointerEventData data) => ExecuteEvents.Send(target, kind, data);

        public static void RunFrames(int n) { for (int i = 0; i < n; i++) RunFrame(); }
        public static void RunFrame()
        {
            if (s_Phase != Phase.None) throw new InvalidOperationException("RunFrame called inside a frame");
            try
            {
                // Time advances by the host-set DeltaTime each frame, not by wall-clock time as in
                // Unity, so Time.time and deltaTime come out the same on every run. Only
                // realtimeSinceStartup follows the real clock.
                Time.Advance(DeltaTime);
                Input.BeginFrame();
                Canvas.UpdateOverlayCanvases();
                foreach (var op in s_AsyncOps.ToArray())
                    if (op.isDone) s_AsyncOps.Remove(op);

                s_Phase = Phase.Start;
                foreach (var mb in s_Behaviours.ToArray())
                    if (!mb.m_Started && mb.m_Awoken && mb.isActiveAndEnabled) { mb.m_Started = true; MessageTable.Call(mb, mb.Messages.Start); }
                s_Phase = Phase.FixedUpdate;
                // FixedUpdate runs exactly once per frame here, whatever DeltaTime is. Unity runs
                // it zero or more times per frame to keep a fixed timestep.
                SendToStarted(m => m.FixedUpdate);
                // Only OnMouseDown is sent. Unity also sends OnMouseUp, OnMouseUpAsButton,
                // OnMouseEnter, OnMouseOver, OnMouseExit and OnMouseDrag, which no behaviour ever
                // receives here.
                SendMouseDown();
                s_Phase = Phase.Update;
                SendToStarted(m => m.Update);
                s_Phase = Phase.Coroutines;
                RunInvokes();
                RunCoroutines(false);
                s_Phase = Phase.LateUpdate;
                SendToStarted(m => m.LateUpdate);
                s_Phase = Phase.GUI;
                // OnGUI is called once per frame with no GUI event processing. Unity calls it
                // several times per frame: once for layout and once per GUI event such as repaint
                // or input.
                SendToStarted(m => m.OnGUI);
                s_Phase = Phase.EndOfFrame;
                RunCoroutines(true);
                foreach (var a in s_EndOfFrameActions.ToArray()) { try { a(); } catch (Exception ex) { Debug.LogException(ex); } }
                s_EndOfFrameActions.Clear();
                s_Phase = Phase.Cleanup;
                ProcessPendingDestroy();
            }
            finally { s_Phase = Phase.None; }
            PerformSceneLoads();
        }

        public static void Quit()
        {
            foreach (var mb in s_Behaviours.ToArray())
                if (!mb.m_Destroyed && mb.m_Awoken && mb.gameObject.activeInHierarchy) MessageTable.Call(mb, mb.Messages.OnApplicationQuit);
            // Unity then tears down the scene, sending OnDisable and OnDestroy, and exits. This
            // stub only sets the flag, and frames keep running for as long as the host calls
            // RunFrame.
            QuitRequested = true;
        }

        // OnMouseDown: a left press sends it to the behaviours on the collider under the mouse (cast from Camera.main, layer 2 ignored)
        static void SendMouseDown()
        {
            Camera cam = Camera.main;
            if (!Input.GetMouseButtonDown(0) || cam == null || !Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out var hit)) return;
            foreach (var mb in hit.collider.GetComponents<MonoBehaviour>())
                if (mb.isActiveAndEnabled) MessageTable.Call(mb, MessageTable.FindMethod(mb.GetType(), "OnMouseDown", 0));
        }

        static void SendToStarted(Func<MessageTable, System.Reflection.MethodInfo> pick)
        {
            foreach (var mb in s_Behaviours.ToArray())
            {
                var m = pick(mb.Messages);
                if (m != null && mb.m_Started && mb.isActiveAndEnabled) MessageTable.Call(mb, m);
            }
        }

        // ---- scenes ----
        internal static void RequestSceneLoad(int buildIndex)
        {
            if (!s_Scenes.ContainsKey(buildIndex))
            {
                Debug.LogError("Scene with build index: " + buildIndex + " couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            s_PendingScene = buildIndex;
            if (s_Phase == Phase.None) PerformSceneLoads();
        }
        internal static void RequestSceneLoad(string name)
        {
            foreach (var kv in s_Scenes)
                if (kv.Value.name == name || System.IO.Path.GetFileNameWithoutExtension(kv.Value.name) == name) { RequestSceneLoad(kv.Key); return; }
            Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
        }

        static void PerformSceneLoads()
        {
            if (s_LoadingScene) return;
            s_LoadingScene = true;
            try
            {
                while (s_PendingScene is int idx)
                {
                    s_PendingScene = null;
                    if (!s_Scenes.TryGetValue(idx, out var entry)) { Debug.LogError("Scene with build index: " + idx + " couldn't be loaded because it has not been added to the build settings."); continue; }
                    foreach (var g in s_Objects.ToArray())
                        if (!g.m_Destroyed && g.m_Transform.m_Parent == null) DestroyGameObject(g);
                    Compact();
                    s_ActiveScene = new Scene(idx, entry.name);
                    try { entry.build?.Invoke(); } catch (Exception ex) { Debug.LogException(ex); }
                    SceneManager.RaiseSceneLoaded(s_ActiveScene);
                }
            }
            finally { s_LoadingScene = false; }
        }

        // ---- life cycle ----
        internal static void OnComponentAdded(Component c)
        {
            if (c.m_GameObject.m_IsTemplate) return;
            Register(c);
            if (c is MonoBehaviour mb && c.m_GameObject.activeInHierarchy) AwakeAndEnable(mb);
        }
        static void Register(Component c)
        {
            if (c is MonoBehaviour mb) s_Behaviours.Add(mb);
            else if (c is Camera cam) s_Cameras.Add(cam);
            else if (c is Canvas cv) Canvas.s_Canvases.Add(cv);
            else if (c is BoxCollider bc) s_BoxColliders.Add(bc);
        }
        internal static void Promote(GameObject root)
        {
            foreach (var g in root.SelfAndDescendants(true))
            {
                if (!g.m_IsTemplate) continue;
                g.m_IsTemplate = false;
                s_Objects.Add(g);
                foreach (var c in g.m_Components) Register(c);
            }
        }

        static void AwakeAndEnable(MonoBehaviour mb)
        {
            if (!mb.m_Awoken) { mb.m_Awoken = true; MessageTable.Call(mb, mb.Messages.Awake); }
            if (mb.enabled && !mb.m_OnEnableCalled && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy)
            {
                mb.m_OnEnableCalled = true;
                MessageTable.Call(mb, mb.Messages.OnEnable);
            }
        }

        internal static void Activate(GameObject go)
        {
            if (go.m_IsTemplate) return;
            foreach (var g in go.SelfAndDescendants(false).ToList())
            {
                if (g.m_Destroyed || !g.activeInHierarchy) continue;
                foreach (var c in g.m_Components.ToArray())
                    if (c is MonoBehaviour mb && !mb.m_Destroyed) AwakeAndEnable(mb);
            }
        }

        internal static void CollectAndDeactivate(GameObject go)
        {
            if (go.m_IsTemplate) return;
            foreach (var g in go.SelfAndDescendants(false).ToList())
                foreach (var c in g.m_Components.ToArray())
                    if (c is MonoBehaviour mb)
                    {
                        StopCoroutines(mb, _ => true);
                        if (mb.m_OnEnableCalled) { mb.m_OnEnableCalled = false; MessageTable.Call(mb, mb.Messages.OnDisable); }
                    }
        }

        internal static void OnEnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || mb.m_GameObject == null || mb.m_GameObject.m_IsTemplate || mb.m_Destroyed) return;
            if (!mb.m_GameObject.activeInHierarchy) return;
            if (mb.enabled) AwakeAndEnable(mb);
            else if (mb.m_OnEnableCalled) { mb.m_OnEnableCalled = false; MessageTable.Call(mb, mb.Messages.OnDisable); }
        }

        // ---- destruction ----
        internal static void ScheduleDestroy(Object o, float t)
        {
            if (Object.IsNull(o)) return;
            if (o is Transform) { Debug.LogError("Destroying the transform component is not allowed."); return; }
            if (IsTemplate(o)) { Debug.LogError("Destroying assets is not permitted to avoid data loss."); return; }
            s_PendingDestroy.Add((o, Time.time + t));
        }

        internal static void DestroyNow(Object o)
        {
            if (Object.IsNull(o)) return;
            if (IsTemplate(o)) { Debug.LogError("Destroying assets is not permitted to avoid data loss."); return; }
            if (o is GameObject go) DestroyGameObject(go);
            else if (o is Transform) Debug.LogError("Destroying the transform component is not allowed.");
            else if (o is Component c) DestroyComponent(c);
            else o.m_Destroyed = true;
        }

        static bool IsTemplate(Object o) => (o as GameObject ?? (o as Component)?.m_GameObject)?.m_IsTemplate == true && !s_CreatingTemplate;

        static void DestroyGameObject(GameObject go)
        {
            if (go.m_Destroyed) return;
            var all = go.SelfAndDescendants(true).ToList();
            if (!go.m_IsTemplate)
            {
                if (go.activeInHierarchy) CollectAndDeactivate(go);
                foreach (var g in all)
                    foreach (var c in g.m_Components.ToArray())
                        if (c is MonoBehaviour mb && mb.m_Awoken && !mb.m_Destroyed) { mb.m_Awoken = false; MessageTable.Call(mb, mb.Messages.OnDestroy); }
            }
            go.m_Transform.m_Parent?.m_Children.Remove(go.m_Transform);
            go.m_Transform.m_Parent = null;
            foreach (var g in all)
            {
                g.m_Destroyed = true;
                foreach (var c in g.m_Components) c.m_Destroyed = true;
            }
        }

        static void DestroyComponent(Component c)
        {
            var go = c.m_GameObject;
            if (c is MonoBehaviour mb && !go.m_IsTemplate)
            {
                StopCoroutines(mb, _ => true);
                if (mb.m_OnEnableCalled) { mb.m_OnEnableCalled = false; MessageTable.Call(mb, mb.Messages.OnDisable); }
                if (mb.m_Awoken) { mb.m_Awoken = false; MessageTable.Call(mb, mb.Messages.OnDestroy); }
            }
            go.m_Components.Remove(c);
            c.m_Destroyed = true;
        }

        static void ProcessPendingDestroy()
        {
            float now = Time.time;
            var due = s_PendingDestroy.Where(p => p.time <= now).ToList();
            s_PendingDestroy.RemoveAll(p => p.time <= now || Object.IsNull(p.obj));
            foreach (var p in due) DestroyNow(p.obj);
            Compact();
        }

        static void Compact()
        {
            s_Objects.RemoveAll(g => g.m_Destroyed);
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
            s_Cameras.RemoveAll(c => c.m_Destroyed);
            s_BoxColliders.RemoveAll(c => c.m_Destroyed);
            s_Coroutines.RemoveAll(c => c.m_Done);
            s_Invokes.RemoveAll(i => i.owner.m_Destroyed);
        }

        // ---- finding ----
        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive, bool firstOnly)
        {
            foreach (var g in s_Objects.ToArray())
            {
                if (g.m_Destroyed || (!includeInactive && !g.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(g)) { yield return g; if (firstOnly) yield break; }
                foreach (var c in g.m_Components)
                    if (type.IsInstanceOfType(c) && !c.m_Destroyed) { yield return c; if (firstOnly) yield break; }
            }
        }

        internal static GameObject FindGameObject(string name)
        {
            if (name == null) return null;
            bool rootOnly = name.StartsWith("/");
            var parts = name.TrimStart('/').Split('/');
            foreach (var g in s_Objects)
            {
                if (g.m_Destroyed || g.name != parts[0] || !g.activeInHierarchy) continue;
                if (rootOnly && g.m_Transform.m_Parent != null) continue;
                if (parts.Length == 1) return g;
                var t = g.m_Transform.Find(string.Join("/", parts, 1, parts.Length - 1));
                if (t != null && t.m_GameObject.activeInHierarchy) return t.m_GameObject;
            }
            return null;
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) { Debug.LogError("Coroutine continue failure"); return null; }
            if (Object.IsNull(owner) || !owner.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner?.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { m_Owner = owner, m_Root = routine, m_MethodName = methodName };
            co.m_Stack.Push(routine);
            s_Coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (var co in s_Coroutines)
                if (co.m_Owner == (object)owner && !co.m_Done && match(co)) co.m_Done = true;
        }

        static void Step(Coroutine co)
        {
            while (!co.m_Done)
            {
                var top = co.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex, co.m_Owner); co.m_Done = true; return; }
                if (co.m_Done) return;
                if (!moved)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count == 0) { co.m_Done = true; return; }
                    continue;
                }
                object y = top.Current;
                int frame = Time.frameCount;
                co.m_ResumeFrame = frame + 1;
                co.m_ResumeTime = float.NegativeInfinity;
                co.m_EndOfFrame = false;
                switch (y)
                {
                    case IEnumerator nested:
                        co.m_Stack.Push(nested);
                        continue;
                    case Coroutine other:
                        if (other.m_Done) continue;
                        co.m_WaitCoroutine = other;
                        return;
                    case AsyncOperation op:
                        co.m_WaitOperation = op;
                        return;
                    case WaitForSeconds w:
                        co.m_ResumeTime = Time.time + w.m_Seconds;
                        return;
                    case WaitForEndOfFrame _:
                        co.m_EndOfFrame = true;
                        co.m_ResumeFrame = s_Phase != Phase.None && s_Phase < Phase.EndOfFrame ? frame : frame + 1;
                        return;
                    default:
                        return;
                }
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var co in s_Coroutines.ToArray())
            {
                if (co.m_Done) continue;
                if (Object.IsNull(co.m_Owner) || !co.m_Owner.m_GameObject.activeInHierarchy) { co.m_Done = true; continue; }
                if (co.m_EndOfFrame != endOfFrame || Time.frameCount < co.m_ResumeFrame || Time.time < co.m_ResumeTime) continue;
                if (co.m_WaitCoroutine != null) { if (!co.m_WaitCoroutine.m_Done) continue; co.m_WaitCoroutine = null; }
                if (co.m_WaitOperation != null) { if (!co.m_WaitOperation.isDone) continue; co.m_WaitOperation = null; }
                Step(co);
            }
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        // ---- Invoke ----
        internal static void AddInvoke(MonoBehaviour owner, string name, float time, float repeat)
        {
            if (repeat == 0f) { Debug.LogError("Invoke repeat rate has to be larger than 0"); return; }
            s_Invokes.Add(new InvokeEntry { owner = owner, name = name, time = Time.time + time, repeat = repeat, frame = Time.frameCount });
        }
        internal static void CancelInvokes(MonoBehaviour owner, string name) => s_Invokes.RemoveAll(i => i.owner == (object)owner && (name == null || i.name == name));

        static void RunInvokes()
        {
            foreach (var inv in s_Invokes.ToArray())
            {
                if (!s_Invokes.Contains(inv)) continue;
                if (Object.IsNull(inv.owner)) { s_Invokes.Remove(inv); continue; }
                if (inv.frame >= Time.frameCount || Time.time < inv.time) continue;
                if (inv.repeat > 0f) inv.time += inv.repeat; else s_Invokes.Remove(inv);
                var m = MessageTable.FindMethod(inv.owner.GetType(), inv.name, 0);
                if (m == null) { Debug.LogError("Trying to Invoke method: " + inv.owner.GetType().Name + "." + inv.name + " couldn't be called."); continue; }
                MessageTable.Call(inv.owner, m);
            }
        }
    }

    public static class Time
    {
        static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup => (float)s_Clock.Elapsed.TotalSeconds;
        internal static void Advance(float dt)
        {
            frameCount++;
            deltaTime = dt * timeScale;
            time += deltaTime;
        }
        internal static void Reset() { time = 0; deltaTime = 0; frameCount = 0; timeScale = 1f; }
    }
}
