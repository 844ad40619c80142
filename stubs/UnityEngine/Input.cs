// Stand-in for the Unity engine (UnityEngine.Input, KeyCode, Touch, EventModifiers, EventType): input read from what the host fed through EngineLoop.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        internal static readonly HashSet<KeyCode> s_Keys = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_PrevKeys = new HashSet<KeyCode>(), s_FrameKeys = new HashSet<KeyCode>();
        internal static readonly bool[] s_Mouse = new bool[7];
        static readonly bool[] s_PrevMouse = new bool[7], s_FrameMouse = new bool[7];
        internal static Vector3 s_MousePosition;
        static Vector3 s_FrameMousePosition, s_MouseDelta;
        internal static readonly Dictionary<string, float> s_PendingAxes = new Dictionary<string, float>();
        static readonly Dictionary<string, float> s_FrameAxes = new Dictionary<string, float>();
        /// <summary>
        /// Nothing ever fills this array, so touchCount is always 0, touches is always empty and
        /// GetTouch always throws; Unity reports the device's current touches.
        /// </summary>
        static readonly Touch[] s_FrameTouches = new Touch[0];

        static readonly HashSet<string> s_DefaultAxes = new HashSet<string>
            { "Horizontal", "Vertical", "Fire1", "Fire2", "Fire3", "Jump", "Mouse X", "Mouse Y", "Mouse ScrollWheel", "Submit", "Cancel" };

        internal static void BeginFrame()
        {
            s_PrevKeys.Clear(); s_PrevKeys.UnionWith(s_FrameKeys);
            s_FrameKeys.Clear(); s_FrameKeys.UnionWith(s_Keys);
            Array.Copy(s_FrameMouse, s_PrevMouse, 7);
            Array.Copy(s_Mouse, s_FrameMouse, 7);
            s_MouseDelta = s_MousePosition - s_FrameMousePosition;
            s_FrameMousePosition = s_MousePosition;
            s_FrameAxes.Clear();
            foreach (var kv in s_PendingAxes) s_FrameAxes[kv.Key] = kv.Value;
            s_PendingAxes.Clear();
        }

        internal static void Reset()
        {
            s_Keys.Clear(); s_PrevKeys.Clear(); s_FrameKeys.Clear();
            Array.Clear(s_Mouse); Array.Clear(s_PrevMouse); Array.Clear(s_FrameMouse);
            s_MousePosition = s_FrameMousePosition = s_MouseDelta = Vector3.zero;
            s_PendingAxes.Clear(); s_FrameAxes.Clear();
        }

        static bool Held(HashSet<KeyCode> keys, bool[] mouse, KeyCode k)
        {
            if (k >= KeyCode.Mouse0 && k <= KeyCode.Mouse6) return mouse[k - KeyCode.Mouse0];
            return keys.Contains(k);
        }
        public static bool GetKey(KeyCode key) => Held(s_FrameKeys, s_FrameMouse, key);
        public static bool GetKeyDown(KeyCode key) => Held(s_FrameKeys, s_FrameMouse, key) && !Held(s_PrevKeys, s_PrevMouse, key);
        public static bool GetKeyUp(KeyCode key) => !Held(s_FrameKeys, s_FrameMouse, key) && Held(s_PrevKeys, s_PrevMouse, key);
        static int CheckButton(int b)
        {
            if (b < 0 || b > 6) throw new ArgumentException("Invalid mouse button index.");
            return b;
        }
        public static bool GetMouseButton(int button) => s_FrameMouse[CheckButton(button)];
        public static bool GetMouseButtonDown(int button) => s_FrameMouse[CheckButton(button)] && !s_PrevMouse[button];
        public static bool GetMouseButtonUp(int button) => !s_FrameMouse[CheckButton(button)] && s_PrevMouse[button];

        public static Vector3 mousePosition => s_FrameMousePosition;

        public static float GetAxis(string axisName)
        {
            if (axisName != null && s_FrameAxes.TryGetValue(axisName, out var v)) return v;
            switch (axisName)
            {
                case "Mouse X": return s_MouseDelta.x * 0.1f;
                case "Mouse Y": return s_MouseDelta.y * 0.1f;
                // Horizontal and Vertical jump straight to -1, 0 or 1 here from the arrow and WASD
                // keys unless the host fed a value; Unity's GetAxis eases toward that target by
                // the axis's sensitivity and gravity, so these unsmoothed values match Unity's
                // GetAxisRaw instead.
                case "Horizontal": return Dir(KeyCode.RightArrow, KeyCode.D) - Dir(KeyCode.LeftArrow, KeyCode.A);
                case "Vertical": return Dir(KeyCode.UpArrow, KeyCode.W) - Dir(KeyCode.DownArrow, KeyCode.S);
            }
            // Other built-in axes such as Fire1, Jump or Mouse ScrollWheel always read 0 here
            // unless the host fed a value, whatever keys or buttons are held; in Unity they follow
            // their bound inputs, for example Fire1 with left Ctrl or mouse button 0 and Jump with
            // space.
            if (axisName != null && s_DefaultAxes.Contains(axisName)) return 0f;
            throw new ArgumentException("Input Axis " + axisName + " is not setup.\n To change the input settings use: Edit -> Settings -> Input");
        }
        static float Dir(KeyCode a, KeyCode b) => s_FrameKeys.Contains(a) || s_FrameKeys.Contains(b) ? 1f : 0f;

        public static int touchCount => s_FrameTouches.Length;
        public static Touch[] touches => (Touch[])s_FrameTouches.Clone();
        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= s_FrameTouches.Length) throw new ArgumentException("Index out of bounds.");
            return s_FrameTouches[index];
        }
    }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    /// <summary>
    /// Only position and phase exist here; Unity's Touch also has fingerId, deltaPosition, tapCount
    /// and other members.
    /// </summary>
    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    [Flags]
    public enum EventModifiers { None = 0, Shift = 1, Control = 2, Alt = 4, Command = 8, Numeric = 16, CapsLock = 32, FunctionKey = 64 }

    public enum EventType
    {
        MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8,
        DragUpdated = 9, DragPerform = 10, DragExited = 15, Ignore = 11, Used = 12, ValidateCommand = 13, ExecuteCommand = 14,
        ContextClick = 16, MouseEnterWindow = 20, MouseLeaveWindow = 21
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Delete = 127, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260, Keypad5 = 261, Keypad6 = 262, Keypad7 = 263, Keypad8 = 264, Keypad9 = 265,
        KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293, F13 = 294, F14 = 295, F15 = 296,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41, Asterisk = 42, Plus = 43,
        Comma = 44, Minus = 45, Period = 46, Slash = 47, Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109, N = 110, O = 111, P = 112,
        Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
        Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        RightCommand = 309, RightApple = 309, LeftCommand = 310, LeftApple = 310, LeftWindows = 311, RightWindows = 312, AltGr = 313,
        Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325, Mouse3 = 326, Mouse4 = 327, Mouse5 = 328, Mouse6 = 329
    }
}
