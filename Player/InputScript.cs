// The input script: one event a line, fed to the engine as a user's mouse, keys, UI clicks and dialog answers, each followed by frames.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using ByTheTale.StateMachine;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Each input line becomes engine input followed by one or more frames. Every handler checks its
/// word count with Args before parsing anything. Every parse or lookup failure is thrown as a
/// FormatException made by Bad, so Execute can report it and the script goes on with the next line.
/// </summary>
public class InputScript
{
    /// <summary>
    /// Native entry points used by the msgbox and drop commands. The drop command treats a negative
    /// result from HostDropFile as a refusal.
    /// </summary>
    [DllImport("user32.dll")]
    static extern void HostQueueMessageBoxAnswer(int id);
    [DllImport("user32.dll", CharSet = CharSet.Ansi)]
    static extern int HostDropFile(string path);

    /// <summary>
    /// Using the invariant culture means "0.5" parses, and dumps print with a dot, whatever the
    /// machine locale is.
    /// </summary>
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    /// <summary>
    /// Receives both the per-line error reports and the dump output.
    /// </summary>
    readonly TextWriter output;
    /// <summary>
    /// Counts every line passed to Execute, blank and comment lines included, so reported numbers
    /// match the script's own lines. It keeps counting across several Run calls on the same
    /// instance.
    /// </summary>
    int lineNumber;

    /// <summary>
    /// The number of intermediate moves in a drag; Drag explains how it shapes the path.
    /// </summary>
    public int DragSteps = 8;

    public InputScript(TextWriter output)
    {
        this.output = output;
    }

    public void Run(TextReader reader)
    {
        string line;
        // Stops at end of input or as soon as the engine asks to quit. A failing line has already
        // been reported by Execute and does not end the loop.
        while (!EngineLoop.QuitRequested && (line = reader.ReadLine()) != null)
            Execute(line);
    }

    // 执行一行；有误时报告 "line N: 原因" 并返回 false
    public bool Execute(string line)
    {
        lineNumber++;
        line = line.Trim();
        // Passing a null separator splits on any whitespace, and empty entries are dropped, so
        // runs of spaces or tabs between words do no harm.
        string[] a = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        // A line counts as a comment only when its first word starts with '#'. A '#' later in the
        // line is an ordinary argument.
        if (a.Length == 0 || a[0].StartsWith("#"))
            return true;
        try
        {
            // rest is the line after the command word, trimmed but keeping inner spaces. Commands
            // that take a path or free text read it, so "answer C:\My Files\a.txt" gets the whole
            // path "C:\My Files\a.txt".
            Do(a, line.Substring(a[0].Length).Trim());
            return true;
        }
        catch (Exception e)
        {
            // Every exception is caught here, not only those from Bad, so errors thrown by the
            // engine while frames run are also reported with the line number.
            output.WriteLine("line " + lineNumber + ": " + e.Message);
            return false;
        }
    }

    void Do(string[] a, string rest)
    {
        // Only the command word is lowercased at this point; each handler matches its own
        // arguments.
        switch (a[0].ToLowerInvariant())
        {
            case "frames":
                // Args counts the command word too, so (2, 2) means exactly one argument.
                Args(a, 2, 2);
                // Int refuses negative counts, and "frames 0" runs no frame.
                EngineLoop.RunFrames(Int(a[1]));
                break;
            case "wait":
                // 按真实时间跑帧（像播放器一样）：网络请求在这段时间里完成
                Args(a, 2, 2);
                // The duration is parsed again at every check, and each frame is followed by a 5
                // ms sleep inside the measured time. For example, "wait 1" keeps running frames
                // until the stopwatch passes one second. A zero or negative duration runs no
                // frame.
                for (var clock = System.Diagnostics.Stopwatch.StartNew(); clock.Elapsed.TotalSeconds < Num(a[1]); System.Threading.Thread.Sleep(5))
                    EngineLoop.RunFrame();
                break;
            case "mouse":
                Args(a, 3, 3);
                Move(Num(a[1]), Num(a[2]));
                break;
            case "press":
            case "release":
                // The button word is optional; without it MouseButton gives 0, the left button.
                Args(a, 1, 2);
                Mouse(MouseButton(a, 1), a[0] == "press");
                break;
            case "click":
                Args(a, 3, 7);
                // Modifiers go down before the move, so all three frames of the click (move,
                // press, release) see them held. They are released afterwards without an extra
                // frame.
                int button = Held(a, 3, true);
                Move(Num(a[1]), Num(a[2]));
                Mouse(button, true);
                Mouse(button, false);
                Held(a, 3, false);
                break;
            case "drag":
                Args(a, 5, 9);
                // Held runs before Drag does, so the modifiers are already down for the move to
                // the start point.
                Drag(Num(a[1]), Num(a[2]), Num(a[3]), Num(a[4]), Held(a, 5, true));
                Held(a, 5, false);
                break;
            case "scroll":
                Args(a, 2, 2);
                // The raw number from the line is the axis value for exactly one frame.
                EngineLoop.SetAxis("Mouse ScrollWheel", Num(a[1]));
                EngineLoop.RunFrame();
                break;
            case "key":
                Key(a);
                break;
            case "ui":
                Args(a, 2, int.MaxValue);
                // The value is cut from rest so it may contain spaces. hasValue tells a toggle
                // given no word apart from one given an explicit state.
                Ui(a[1], rest.Substring(a[1].Length).Trim(), a.Length > 2);
                break;
            case "point":
                Args(a, 3, 6);
                Point(a);
                break;
            case "answer":
                Args(a, 2, int.MaxValue);
                // "cancel" queues a null answer. Any other text is resolved to a full path against
                // the current directory.
                SFB.FileBrowser.QueueAnswer(rest == "cancel" ? null : Path.GetFullPath(rest));
                break;
            case "msgbox":
                Args(a, 2, 2);
                // These ids are paired by position with the words on the next line: ok→1,
                // cancel→2, yes→6, no→7.
                int[] ids = { 1, 2, 6, 7 };
                int i = Array.IndexOf(new[] { "ok", "cancel", "yes", "no" }, a[1].ToLowerInvariant());
                if (i < 0)
                    throw Bad("msgbox wants ok, cancel, yes or no");
                HostQueueMessageBoxAnswer(ids[i]);
                break;
            case "drop":
                Args(a, 2, int.MaxValue);
                if (HostDropFile(Path.GetFullPath(rest)) < 0)
                    throw Bad("the window does not accept dropped files");
                // One frame lets the engine handle the drop before the next line runs.
                EngineLoop.RunFrame();
                break;
            case "dump":
                // Args is not called for dump, so any words after it are ignored.
                foreach (string l in DumpLines())
                    output.WriteLine(l);
                break;
            default:
                throw Bad("unknown command '" + a[0] + "'");
        }
    }

    /// <summary>
    /// Move and Mouse each change one input and then run exactly one frame, so every mouse step is
    /// seen on its own frame.
    /// </summary>
    void Move(float x, float y)
    {
        EngineLoop.SetMousePosition(new Vector3(x, y, 0));
        EngineLoop.RunFrame();
    }

    void Mouse(int button, bool down)
    {
        EngineLoop.SetMouseButton(button, down);
        EngineLoop.RunFrame();
    }

    void Drag(float x1, float y1, float x2, float y2, int button)
    {
        // A drag takes DragSteps + 3 frames: one move, one press, DragSteps moves, one release.
        // The positions are linear: with 8 steps from (0,0) to (80,40), step 1 lands on (10,5) and
        // step 8 exactly on (80,40). With 0 steps the button goes down and up at the start point.
        Move(x1, y1);
        Mouse(button, true);
        for (int i = 1; i <= DragSteps; i++)
            Move(x1 + (x2 - x1) * i / DragSteps, y1 + (y2 - y1) * i / DragSteps);
        Mouse(button, false);
    }

    // key NAME [ctrl] [shift] [alt]：修饰键按下，键按下一帧、抬起一帧，修饰键抬起
    void Key(string[] a)
    {
        Args(a, 2, 5);
        KeyCode key;
        // A single digit is turned into the top-row key name, so "5" becomes "Alpha5".
        string name = a[1].Length == 1 && char.IsDigit(a[1][0]) ? "Alpha" + a[1] : a[1];
        // Enum.TryParse also accepts a number as a raw enum value, so a name that is itself an
        // integer is refused. "42" fails here, while "a" or "escape" parse, ignoring case.
        if (!Enum.TryParse(name, true, out key) || int.TryParse(name, out _))
            throw Bad("unknown key '" + a[1] + "'");
        // Modifiers are parsed before any key state changes, so a bad modifier word leaves nothing
        // held.
        List<KeyCode> mods = Mods(a.Skip(2));
        foreach (KeyCode m in mods)
            EngineLoop.SetKey(m, true);
        EngineLoop.SetKey(key, true);
        EngineLoop.RunFrame();
        EngineLoop.SetKey(key, false);
        EngineLoop.RunFrame();
        // The modifiers are released without a frame; the next command's first frame sees them up.
        foreach (KeyCode m in mods)
            EngineLoop.SetKey(m, false);
    }

    // ui NAME [VALUE]：按名字找控件（激活的优先），点击或设值，再跑一帧
    void Ui(string name, string value, bool hasValue)
    {
        Selectable target = null;
        // FindObjectsOfTypeAll also returns inactive objects. A control that exists but is hidden
        // is therefore still found, and is reported as "not active" rather than as missing.
        foreach (Selectable s in Resources.FindObjectsOfTypeAll<Selectable>())
        {
            if (s.name != name)
                continue;
            // The first active match wins at once. Otherwise the first inactive match is kept, so
            // the error below can name it.
            if (s.gameObject.activeInHierarchy)
            {
                target = s;
                break;
            }
            if (target == null)
                target = s;
        }
        if (target == null)
            throw Bad("no Button, Toggle, Slider, Dropdown or InputField named '" + name + "'");
        if (!target.gameObject.activeInHierarchy)
            throw Bad("'" + name + "' is not active");
        if (!target.IsInteractable())
            throw Bad("'" + name + "' is not interactable");
        if (target is Button button)
        {
            button.onClick.Invoke();
        }
        else if (target is Toggle toggle)
        {
            // With no value the toggle flips; with a value, Bool sets the state explicitly.
            toggle.isOn = hasValue ? Bool(value) : !toggle.isOn;
        }
        else if (target is Slider slider)
        {
            // A slider needs a value; an empty one fails in Num.
            slider.value = Num(value);
        }
        else if (target is Dropdown dropdown)
        {
            int index;
            // A whole number is taken as an index; otherwise the text must equal an option's
            // caption exactly, and FindIndex gives -1 when nothing matches. With options "Light"
            // and "Dark", both "1" and "Dark" pick index 1, while "2" is out of range.
            if (!int.TryParse(value, out index))
                index = dropdown.options.FindIndex(o => o.text == value);
            if (index < 0 || index >= dropdown.options.Count)
                throw Bad("'" + name + "' has no option '" + value + "'");
            dropdown.value = index;
        }
        else if (target is InputField field)
        {
            field.text = value;
            // onEndEdit is raised with the text the field holds after the assignment, which is how
            // a user finishing an edit would trigger it.
            field.onEndEdit.Invoke(field.text);
        }
        else
        {
            // Any other Selectable type is refused, and the message names the type.
            throw Bad("'" + name + "' is a " + target.GetType().Name);
        }
        // One frame after every successful change lets its handlers take effect before the next
        // line.
        EngineLoop.RunFrame();
    }

    // point NAME enter|exit|down|up|click|drag [X Y] [left|right|middle]：EventSystem 射线检测到该界面物体时发给它的指针事件
    void Point(string[] a)
    {
        var kinds = new[] { EventTriggerType.PointerEnter, EventTriggerType.PointerExit, EventTriggerType.PointerDown,
            EventTriggerType.PointerUp, EventTriggerType.PointerClick, EventTriggerType.Drag };
        // The words and the event kinds on the previous line are paired by position.
        int k = Array.IndexOf(new[] { "enter", "exit", "down", "up", "click", "drag" }, a[2].ToLowerInvariant());
        if (k < 0)
            throw Bad("point wants enter, exit, down, up, click or drag");
        // GameObject.Find sees only active objects, unlike the lookup used by the ui command.
        GameObject target = GameObject.Find(a[1]);
        if (target == null)
            throw Bad("no active object named '" + a[1] + "'");
        // With X and Y given, the pointer moves there; otherwise the current mouse position is
        // reused. The button word then sits at a[5] or a[3]: "point Arrow down 100 200 right"
        // reads a[5], and "point Arrow down right" reads a[3].
        Vector3 at = a.Length >= 5 ? new Vector3(Num(a[3]), Num(a[4]), 0) : Input.mousePosition;
        EngineLoop.SetMousePosition(at);
        var data = new PointerEventData(EventSystem.current)
        {
            position = at,
            button = (PointerEventData.InputButton)MouseButton(a, a.Length >= 5 ? 5 : 3),
        };
        EngineLoop.SendPointerEvent(target, kinds[k], data);
        EngineLoop.RunFrame();
    }

    // 每块积木一行（按实例 ID），然后是当前状态与撤销深度
    public static List<string> DumpLines()
    {
        var lines = new List<string>();
        Creator c = Creator.Instance;
        // Without a Creator instance, the dump is the single line "state none".
        if (c == null)
        {
            lines.Add("state none");
            return lines;
        }
        // Sorting by InstanceID keeps the block order the same from run to run, so two dumps can
        // be compared line by line.
        foreach (BlockInstance b in c.Blocks.Values.OrderBy(b => b.InstanceID))
        {
            Vector3 p = b.transform.position, r = b.transform.eulerAngles;
            // Each block line shows Ref's ID when Ref is set, otherwise the object's name.
            // Positions go through F and angles through A, so they print at a fixed precision.
            lines.Add("block " + b.InstanceID + " " + (b.Ref != null ? b.Ref.ID : b.name) + " " + b.MaterialId
                + " pos=(" + F(p.x) + "," + F(p.y) + "," + F(p.z) + ") rot=(" + A(r.x) + "," + A(r.y) + "," + A(r.z) + ")"
                + " visible=" + (b.Visible ? "true" : "false") + " selected=" + (c.SelectedBlocks.ContainsKey(b.InstanceID) ? "true" : "false"));
        }
        lines.Add("state " + StateName(c));
        // The undo depth is the number of entries in ActionQueue.
        lines.Add("undo " + c.ActionQueue.Count);
        return lines;
    }

    public static string StateName(Creator c)
    {
        var isCurrent = typeof(MachineBehaviour).GetMethod("IsCurrentState");
        foreach (Type t in typeof(Creator).Assembly.GetTypes())
        {
            // Every concrete State subclass in Creator's assembly is tried against the generic
            // IsCurrentState<T>. The first one that answers true is returned, in the order
            // GetTypes yields them.
            if (t.IsSubclassOf(typeof(State)) && !t.IsAbstract && (bool)isCurrent.MakeGenericMethod(t).Invoke(c, null))
                return t.Name;
        }
        return "none";
    }

    static string F(float v)
    {
        // The value is rounded to two places. Adding 0f turns a negative zero into a positive one,
        // so -0.001 prints "0.00" rather than "-0.00".
        return ((float)Math.Round(v, 2) + 0f).ToString("F2", Inv);
    }

    static string A(float v)
    {
        // Rounding happens before the modulo, so an angle just under 360 folds to zero: 359.996 →
        // 360 → 0 → "0.00".
        return F((float)(Math.Round(v, 2) % 360));
    }

    /// <summary>
    /// Each word maps to the left-hand key; a word given twice is added twice.
    /// </summary>
    static List<KeyCode> Mods(IEnumerable<string> names)
    {
        var mods = new List<KeyCode>();
        foreach (string m in names)
        {
            switch (m.ToLowerInvariant())
            {
                case "ctrl": mods.Add(KeyCode.LeftControl); break;
                case "shift": mods.Add(KeyCode.LeftShift); break;
                case "alt": mods.Add(KeyCode.LeftAlt); break;
                default: throw Bad("unknown modifier '" + m + "'");
            }
        }
        return mods;
    }

    // 鼠标命令末尾的 [left|right|middle] [ctrl] [shift] [alt]：按住（down）或松开修饰键，返回鼠标键
    static int Held(string[] a, int i, bool down)
    {
        // If a[i] names a button, modifiers start after it; otherwise they start at a[i]. "click
        // 10 20 right shift" gives button 1 with LeftShift, and "click 10 20 ctrl" gives button 0
        // with LeftControl. Callers use it twice, first to press and then to release, and the same
        // words are parsed both times.
        bool named = a.Length > i && Array.IndexOf(new[] { "left", "right", "middle" }, a[i].ToLowerInvariant()) >= 0;
        foreach (KeyCode m in Mods(a.Skip(named ? i + 1 : i)))
            EngineLoop.SetKey(m, down);
        return MouseButton(a, named ? i : a.Length);
    }

    static int MouseButton(string[] a, int i)
    {
        // A missing word means button 0, the left button.
        if (a.Length <= i)
            return 0;
        int b = Array.IndexOf(new[] { "left", "right", "middle" }, a[i].ToLowerInvariant());
        if (b < 0)
            throw Bad("mouse button must be left, right or middle");
        return b;
    }

    static void Args(string[] a, int min, int max)
    {
        // Counts include the command word, so the message subtracts one. Args(a, 3, 7) yields
        // "'click' takes 2 to 6 arguments", and Args(a, 2, int.MaxValue) yields "takes at least 1
        // arguments".
        if (a.Length < min || a.Length > max)
            throw Bad("'" + a[0] + "' takes " + (min == max ? "" : max == int.MaxValue ? "at least " : (min - 1) + " to ") + (max == int.MaxValue || min == max ? min - 1 : max - 1) + " arguments");
    }

    static int Int(string s)
    {
        int v;
        // Parsed in the invariant culture; negative values are refused as counts.
        if (!int.TryParse(s, NumberStyles.Integer, Inv, out v) || v < 0)
            throw Bad("'" + s + "' is not a count");
        return v;
    }

    static float Num(string s)
    {
        float v;
        if (!float.TryParse(s, NumberStyles.Float, Inv, out v))
            throw Bad("'" + s + "' is not a number");
        return v;
    }

    static bool Bool(string s)
    {
        // Only these six words are accepted, ignoring case.
        switch (s.ToLowerInvariant())
        {
            case "on": case "true": case "1": return true;
            case "off": case "false": case "0": return false;
        }
        throw Bad("'" + s + "' is not on/off");
    }

    static FormatException Bad(string reason)
    {
        // The exception is returned, not thrown, and callers write "throw Bad(...)". Execute
        // prints its message after the line number.
        return new FormatException(reason);
    }
}
