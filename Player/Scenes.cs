// The scenes, built in code as Unity's scene files and inspector would hold them: objects, components, serialized fields, listeners.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static partial class Scenes
{
    // roots switched on once the whole scene exists (Unity wakes a scene only after loading it)
    static readonly List<GameObject> roots = new List<GameObject>();

    [System.Runtime.InteropServices.DllImport("user32.dll")]
    static extern void HostResetWindow();

    // the time source that WebInterface asks for the contest window (add_goods.php)
    const string TimeSourceHost = "www.timesource.example";

    // fresh engine state and window, data folder (plays the Unity project folder), server and time source addresses, scenes
    public static void Setup(string dataDir, string server, bool renderNode, int width = 1920, int height = 1080, string timeSource = null)
    {
        EngineLoop.Reset();
        HostResetWindow();
        // Taking the full path keeps DataPath and PlayerPrefsPath absolute even when dataDir is
        // relative; DataPath also gets forward slashes, the separator Application.dataPath uses.
        dataDir = Path.GetFullPath(dataDir);
        EngineLoop.DataPath = Path.Combine(dataDir, "Assets").Replace('\\', '/');
        Directory.CreateDirectory(EngineLoop.DataPath);
        EngineLoop.PlayerPrefsPath = Path.Combine(dataDir, "PlayerPrefs.json");
        EngineLoop.SetScreenSize(width, height);
        EngineLoop.SetQualityNames("Fast", "Good", "simple");
        // An empty or null server falls back to a local default. Trailing slashes are trimmed and
        // exactly one is added, so an address with no slash or with several slashes ends in a
        // single one.
        WebInterface.serverURL = (string.IsNullOrEmpty(server) ? "http://127.0.0.1:8080/" : server).TrimEnd('/') + "/";
        // Without its own timeSource, the time-source host is mapped to the game server.
        EngineLoop.MapHost(TimeSourceHost, string.IsNullOrEmpty(timeSource) ? WebInterface.serverURL : timeSource);
        Register(renderNode);
    }

    public static void Register(bool renderNode)
    {
        // Build index 0 is always the start scene; index 1 is either the render node scene or the
        // editor, and renderNode picks which one is registered.
        EngineLoop.RegisterScene(0, "Level_1_Menu", () => Build(StartScene));
        if (renderNode)
            EngineLoop.RegisterScene(1, "RenderScene", () => Build(RenderScene));
        else
            EngineLoop.RegisterScene(1, "MiddleScene", () => Build(Editor));
    }

    // runs frames, paced like a player, until the scene is loaded, or the start screen's server check is over and it
    // waits for its Start button (online); then a few more
    public static bool RunUntil(int buildIndex, double seconds = 30)
    {
        // The loop runs at least one frame even if the scene is already active. It stops on the
        // wanted scene, when no coroutine is running, or at the time limit, and the result is
        // checked again after five extra frames.
        Stopwatch clock = Stopwatch.StartNew();
        do
        {
            EngineLoop.RunFrame();
            Thread.Sleep(5);
        }
        while (SceneManager.GetActiveScene().buildIndex != buildIndex && EngineLoop.CoroutinesRunning && clock.Elapsed.TotalSeconds < seconds);
        EngineLoop.RunFrames(5);
        return SceneManager.GetActiveScene().buildIndex == buildIndex;
    }

    static void Build(Action build)
    {
        // Clearing first drops roots left behind by an earlier build that threw before reaching
        // its own Clear.
        roots.Clear();
        build();
        // Roots are switched on only after build has created every object, so no component wakes
        // up while the scene is half made.
        foreach (GameObject root in roots)
            root.SetActive(true);
        roots.Clear();
    }

    // scene 0: start screen; WebInterface.Start checks the server and loads scene 1
    static void StartScene()
    {
        Cam("Main Camera");
        Go("EventSystem").AddComponent<EventSystem>();
        GameObject web = Go("WebInterface");
        WebInterface wi = web.AddComponent<WebInterface>();
        web.AddComponent<WebLogin>();
        Transform main = Ui("Canvas_Main", CanvasRoot("Canvas").transform).transform;
        Btn("StartButton", main, wi.Begin);
    }

    // render node: RenderPic takes jobs from the server and renders them with its own Creator
    static void RenderScene()
    {
        Creator creator = Core();
        Transform rig = Go("CameraRig").transform;
        RenderPic pic = Go("RenderPic").AddComponent<RenderPic>();
        pic.creator = creator;
        pic.ShotCamera = Cam("ShotCamera", rig);
        pic.LightPoint = Go("LightPoint").transform;
        // The Reflection object starts inactive: with no parent and active set to false, it is
        // never put in roots.
        pic.Reflection = Go("Reflection", null, false).transform;
        pic.texture = Ui<RawImage>("RenderResult", CanvasRoot("Canvas").transform);
    }

    // what every scene with a Creator has: light, event system, data tables, sound, Bind_Creator
    static Creator Core()
    {
        Go("Directional Light").AddComponent<Light>().type = LightType.Directional;
        Go("EventSystem").AddComponent<EventSystem>();
        UIdataManager data = Go("UIdataManager").AddComponent<UIdataManager>();
        data.BlockCsv = Resources.Load<TextAsset>("BlocksTable");
        data.ColorCsv = Resources.Load<TextAsset>("ColorTable");
        GameObject sound = Go("SoundController");
        SoundController sc = sound.AddComponent<SoundController>();
        sc.Controller = sound.AddComponent<AudioSource>();
        // Every public AudioClip field gets an empty clip named after the field, so none of those
        // fields is null.
        foreach (FieldInfo f in typeof(SoundController).GetFields())
        {
            if (f.FieldType == typeof(AudioClip))
                f.SetValue(sc, new AudioClip { name = f.Name });
        }
        return Go("Bind_Creator").AddComponent<Creator>();
    }

    // ---- small builders ----

    static GameObject Go(string name, Transform parent = null, bool active = true)
    {
        return Make(new GameObject(name), parent, active);
    }

    static GameObject Ui(string name, Transform parent, bool active = true)
    {
        GameObject g = Make(new GameObject(name, typeof(RectTransform)), parent, active);
        // Layer 5 marks every object built here as UI; the PDF camera draws only this layer.
        g.layer = 5;
        return g;
    }

    static GameObject Make(GameObject g, Transform parent, bool active)
    {
        // A parentless object is always made inactive at first. If it should be active, it waits
        // in roots for Build to switch it on; otherwise it stays off.
        if (parent == null)
        {
            g.SetActive(false);
            if (active)
                roots.Add(g);
        }
        else
        {
            // With worldPositionStays false the local transform stays as created. The child's own
            // flag is set now, but while building, its parentless root is still inactive, so the
            // child wakes only when Build activates that root.
            g.transform.SetParent(parent, false);
            g.SetActive(active);
        }
        return g;
    }

    static T Ui<T>(string name, Transform parent, bool active = true) where T : Component
    {
        return Ui(name, parent, active).AddComponent<T>();
    }

    static Camera Cam(string name, Transform parent = null)
    {
        GameObject g = Go(name, parent);
        // The MainCamera tag lets Camera.main find this camera, which BlockInstance uses for its
        // mouse ray and BlockINI for the background colour.
        g.tag = "MainCamera";
        Camera cam = g.AddComponent<Camera>();
        // Draws every layer except 31.
        cam.cullingMask = ~(1 << 31);
        cam.clearFlags = CameraClearFlags.SolidColor;
        return cam;
    }

    static Canvas CanvasRoot(string name)
    {
        GameObject g = Ui(name, null);
        g.AddComponent<GraphicRaycaster>();
        return g.AddComponent<Canvas>();
    }

    static Text Label(string name, Transform parent, string text = null)
    {
        Text t = Ui<Text>(name, parent);
        // A null text shows the object's name, while an empty string stays empty.
        t.text = text ?? name;
        return t;
    }

    static Button Btn(string name, Transform parent, params UnityAction[] onClick)
    {
        Button b = Ui<Button>(name, parent);
        b.targetGraphic = b.gameObject.AddComponent<Image>();
        Label("Text", b.transform, name);
        // Any number of listeners may be given, including none.
        foreach (UnityAction a in onClick)
            b.onClick.AddListener(a);
        return b;
    }

    static Toggle Tog(string name, Transform parent, ToggleGroup group = null, bool on = false)
    {
        Toggle t = Ui<Toggle>(name, parent);
        t.targetGraphic = t.gameObject.AddComponent<Image>();
        t.graphic = Ui<Image>("Checkmark", t.transform);
        t.group = group;
        // Sets the starting state without firing onValueChanged, so building the scene never runs
        // toggle handlers.
        t.SetIsOnWithoutNotify(on);
        Label("Label", t.transform, name);
        return t;
    }

    static ToggleGroup Group(string name, Transform parent, bool allowOff = false)
    {
        ToggleGroup g = Ui<ToggleGroup>(name, parent);
        g.allowSwitchOff = allowOff;
        return g;
    }

    static Slider Sld(string name, Transform parent, float min, float max, float value, bool whole = false)
    {
        Slider s = Ui<Slider>(name, parent);
        s.minValue = min;
        s.maxValue = max;
        s.wholeNumbers = whole;
        s.value = value;
        return s;
    }

    static Dropdown Drop(string name, Transform parent, params string[] options)
    {
        Dropdown d = Ui<Dropdown>(name, parent);
        d.captionText = Label("Label", d.transform, "");
        d.AddOptions(new List<string>(options));
        return d;
    }

    static InputField InputBox(string name, Transform parent)
    {
        InputField f = Ui<InputField>(name, parent);
        f.textComponent = Label("Text", f.transform, "");
        return f;
    }

    static ScrollRect Scroll(string name, Transform parent, bool active = true)
    {
        ScrollRect s = Ui<ScrollRect>(name, parent, active);
        // Each scroll view gets a child named Content as its content, which callers use as the
        // parent for list items.
        s.content = Ui("Content", s.transform).GetComponent<RectTransform>();
        return s;
    }

    // a private [SerializeField], set as the inspector does
    static void Field(object target, string name, object value)
    {
        // Public and non-public instance fields are searched; if no field has this name, GetField
        // returns null and SetValue throws a NullReferenceException.
        target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
    }

    static void Tip(Component c, string text)
    {
        c.gameObject.AddComponent<ShowTips>().TipsText = text;
    }

    static UnityAction Toggler(GameObject g)
    {
        // Each call of the returned action flips the object between active and inactive.
        return () => g.SetActive(!g.activeSelf);
    }
}
