// Stand-in for UnityEngine.Input, KeyCode and the IMGUI Event: the host presses and releases keys and
// mouse buttons, sets axes and the mouse position; "down" and "up" hold for the one frame in which the
// change is seen. Keys and buttons pressed in a frame reach OnGUI as KeyDown / MouseDown events.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Input, KeyCode and the IMGUI Event: BeginFrame turns the host's requested and
    /// tapped keys into held, down and up sets for one frame, takes the mouse delta gathered since
    /// the last frame, and queues that frame's GUI events.
    /// </summary>
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Clear = 12,
        Return = 13,
        Pause = 19,
        Escape = 27,
        Space = 32,
        Exclaim = 33,
        DoubleQuote = 34,
        Hash = 35,
        Dollar = 36,
        Percent = 37,
        Ampersand = 38,
        Quote = 39,
        LeftParen = 40,
        RightParen = 41,
        Asterisk = 42,
        Plus = 43,
        Comma = 44,
        Minus = 45,
        Period = 46,
        Slash = 47,
        Alpha0 = 48,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        Alpha4 = 52,
        Alpha5 = 53,
        Alpha6 = 54,
        Alpha7 = 55,
        Alpha8 = 56,
        Alpha9 = 57,
        Colon = 58,
        Semicolon = 59,
        Less = 60,
        Equals = 61,
        Greater = 62,
        Question = 63,
        At = 64,
        LeftBracket = 91,
        Backslash = 92,
        RightBracket = 93,
        Caret = 94,
        Underscore = 95,
        BackQuote = 96,
        A = 97,
        B = 98,
        C = 99,
        D = 100,
        E = 101,
        F = 102,
        G = 103,
        H = 104,
        I = 105,
        J = 106,
        K = 107,
        L = 108,
        M = 109,
        N = 110,
        O = 111,
        P = 112,
        Q = 113,
        R = 114,
        S = 115,
        T = 116,
        U = 117,
        V = 118,
        W = 119,
        X = 120,
        Y = 121,
        Z = 122,
        Delete = 127,
        Keypad0 = 256,
        Keypad1 = 257,
        Keypad2 = 258,
        Keypad3 = 259,
        Keypad4 = 260,
        Keypad5 = 261,
        Keypad6 = 262,
        Keypad7 = 263,
        Keypad8 = 264,
        Keypad9 = 265,
        KeypadEnter = 271,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Insert = 277,
        Home = 278,
        End = 279,
        PageUp = 280,
        PageDown = 281,
        F1 = 282,
        F2 = 283,
        F3 = 284,
        F4 = 285,
        F5 = 286,
        F6 = 287,
        F7 = 288,
        F8 = 289,
        F9 = 290,
        F10 = 291,
        F11 = 292,
        F12 = 293,
        Numlock = 300,
        CapsLock = 301,
        ScrollLock = 302,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325,
        Mouse3 = 326,
        Mouse4 = 327,
        Mouse5 = 328,
        Mouse6 = 329
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> heldLastFrame = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> requested = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> tapped = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        private static readonly List<Event> guiEvents = new List<Event>();
        private static Vector3 mouse;
        private static Vector2 mouseDeltaOnce;

        public static Vector3 mousePosition => mouse;

        /// <summary>Host: presses (true) or releases (false) a key or mouse button from the next frame on.</summary>
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed) requested.Add(key);
            else requested.Remove(key);
        }

        /// <summary>Host: presses a key for exactly one frame.</summary>
        public static void Tap(KeyCode key) => tapped.Add(key);

        /// <summary>Host: moves the mouse; the move is also the next frame's "Mouse X" and "Mouse Y" delta.</summary>
        public static void MoveMouse(float dx, float dy)
        {
            mouse = new Vector3(mouse.x + dx, mouse.y + dy, 0f);
            mouseDeltaOnce += new Vector2(dx, dy);
        }

        /// <summary>Host: places the mouse at a screen position.</summary>
        public static void SetMousePosition(Vector3 position) => mouse = position;

        private static Vector2 frameMouseDelta;

        internal static void BeginFrame()
        {
            heldLastFrame.Clear();
            heldLastFrame.UnionWith(held);
            held.Clear();
            held.UnionWith(requested);
            held.UnionWith(tapped);
            tapped.Clear();
            down.Clear();
            up.Clear();
            foreach (KeyCode k in held) if (!heldLastFrame.Contains(k)) down.Add(k);
            foreach (KeyCode k in heldLastFrame) if (!held.Contains(k)) up.Add(k);
            frameMouseDelta = mouseDeltaOnce;
            mouseDeltaOnce = Vector2.zero;

            guiEvents.Clear();
            foreach (KeyCode k in down.OrderBy(k => k))
            {
                // The event gets Input's mouse position unchanged, while in Unity the IMGUI
                // position has its origin at the top left, with y flipped from
                // Input.mousePosition.
                guiEvents.Add(k >= KeyCode.Mouse0 && k <= KeyCode.Mouse6
                    ? new Event { type = EventType.MouseDown, button = k - KeyCode.Mouse0, mousePosition = mouse }
                    : new Event { type = EventType.KeyDown, keyCode = k });
            }
            guiEvents.Add(new Event { type = EventType.Layout });
            guiEvents.Add(new Event { type = EventType.Repaint });
        }

        internal static IEnumerable<Event> GuiEvents() => guiEvents.ToArray();

        internal static void Reset()
        {
            held.Clear();
            heldLastFrame.Clear();
            requested.Clear();
            tapped.Clear();
            down.Clear();
            up.Clear();
            axes.Clear();
            guiEvents.Clear();
            mouse = Vector3.zero;
            mouseDeltaOnce = Vector2.zero;
            frameMouseDelta = Vector2.zero;
        }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        /// <summary>
        /// No smoothing is applied, so this equals GetAxisRaw, while Unity's GetAxis moves toward
        /// the raw value at the axis's configured sensitivity and gravity.
        /// </summary>
        public static float GetAxis(string axisName) => GetAxisRaw(axisName);

        /// <summary>
        /// An axis name that was never set gives 0 here, plus any key or mouse part for the four
        /// built-in names, while Unity throws an ArgumentException for an axis that is not set up
        /// in the Input Manager.
        /// </summary>
        public static float GetAxisRaw(string axisName)
        {
            float value = axes.TryGetValue(axisName, out float v) ? v : 0f;
            switch (axisName)
            {
                case "Mouse X": return value + frameMouseDelta.x;
                case "Mouse Y": return value + frameMouseDelta.y;
                case "Horizontal": return value + (GetKey(KeyCode.D) || GetKey(KeyCode.RightArrow) ? 1f : 0f) - (GetKey(KeyCode.A) || GetKey(KeyCode.LeftArrow) ? 1f : 0f);
                case "Vertical": return value + (GetKey(KeyCode.W) || GetKey(KeyCode.UpArrow) ? 1f : 0f) - (GetKey(KeyCode.S) || GetKey(KeyCode.DownArrow) ? 1f : 0f);
                default: return value;
            }
        }
    }

    public enum EventType
    {
        MouseDown = 0,
        MouseUp = 1,
        MouseMove = 2,
        MouseDrag = 3,
        KeyDown = 4,
        KeyUp = 5,
        ScrollWheel = 6,
        Repaint = 7,
        Layout = 8,
        Used = 12,
        Ignore = 11
    }

    public class Event
    {
        public static Event current { get; internal set; }

        public EventType type;
        public KeyCode keyCode;
        public int button;
        public Vector2 mousePosition;

        public bool isKey => type == EventType.KeyDown || type == EventType.KeyUp;
        public bool isMouse => type == EventType.MouseDown || type == EventType.MouseUp || type == EventType.MouseMove || type == EventType.MouseDrag;
    }
}
