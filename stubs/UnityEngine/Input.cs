// Stand-in for UnityEngine.Input and KeyCode (Unity 4 API). The start program and tests feed it through InputFeed;
// any axis or button name is accepted, and the default input manager's Horizontal/Vertical/Fire/Jump follow the keys.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Quote = 39, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Semicolon = 59, Equals = 61, LeftBracket = 91, Backslash = 92, RightBracket = 93, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5,
        JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9, JoystickButton10, JoystickButton11,
        JoystickButton12, JoystickButton13, JoystickButton14, JoystickButton15, JoystickButton16, JoystickButton17,
        JoystickButton18, JoystickButton19
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position;
        public TouchPhase phase;
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>(), releaseAfterFrame = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static readonly Dictionary<string, bool> buttons = new Dictionary<string, bool>();
        internal static readonly List<Touch> touchList = new List<Touch>();

        /// <summary>
        /// Both are settable static fields here, while Unity's mousePosition and inputString are
        /// read-only properties.
        /// </summary>
        public static Vector3 mousePosition = Vector3.zero;
        public static string inputString = "";

        internal static void ResetAll()
        {
            held.Clear(); down.Clear(); up.Clear(); releaseAfterFrame.Clear();
            axes.Clear(); buttons.Clear(); touchList.Clear();
            mousePosition = Vector3.zero;
            inputString = "";
        }

        internal static void EndFrame()
        {
            down.Clear(); up.Clear();
            foreach (KeyCode k in releaseAfterFrame) { held.Remove(k); up.Add(k); }
            releaseAfterFrame.Clear();
            inputString = "";
        }

        static readonly Dictionary<string, KeyCode[]> defaultButtons = new Dictionary<string, KeyCode[]>
        {
            { "Fire1", new[] { KeyCode.LeftControl, KeyCode.Mouse0 } }, { "Fire2", new[] { KeyCode.LeftAlt, KeyCode.Mouse1 } },
            { "Fire3", new[] { KeyCode.LeftShift, KeyCode.Mouse2 } }, { "Jump", new[] { KeyCode.Space } },
            { "Submit", new[] { KeyCode.Return } }, { "Cancel", new[] { KeyCode.Escape } }
        };

        static KeyCode ParseKey(string name)
        {
            name = name.Trim().ToLowerInvariant();
            switch (name)
            {
                case "up": return KeyCode.UpArrow;
                case "down": return KeyCode.DownArrow;
                case "left": return KeyCode.LeftArrow;
                case "right": return KeyCode.RightArrow;
                case "enter": case "return": return KeyCode.Return;
                case "escape": return KeyCode.Escape;
                case "space": return KeyCode.Space;
                case "left ctrl": return KeyCode.LeftControl;
                case "left shift": return KeyCode.LeftShift;
            }
            if (name.Length == 1 && char.IsDigit(name[0])) return KeyCode.Alpha0 + (name[0] - '0');
            // An unknown key name gives KeyCode.None here, so the string overloads return false;
            // Unity throws an ArgumentException for a key name it does not know.
            return Enum.TryParse(name, true, out KeyCode k) ? k : KeyCode.None;
        }

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
        public static bool GetKey(string name) { return GetKey(ParseKey(name)); }
        public static bool GetKeyDown(string name) { return GetKeyDown(ParseKey(name)); }
        public static bool GetKeyUp(string name) { return GetKeyUp(ParseKey(name)); }

        /// <summary>
        /// Any button name is accepted and an unknown one gives false, where Unity throws an
        /// ArgumentException for a button not set up in the input manager.
        /// </summary>
        public static bool GetButton(string name)
        {
            if (buttons.TryGetValue(name, out bool b) && b) return true;
            return defaultButtons.TryGetValue(name, out KeyCode[] keys) && keys.Any(GetKey);
        }

        /// <summary>
        /// Any axis name is accepted and an unknown one gives 0, where Unity throws an
        /// ArgumentException for an axis not set up.
        /// </summary>
        public static float GetAxis(string name)
        {
            if (axes.TryGetValue(name, out float v)) return v;
            // The keyboard axes jump straight to -1, 0 or 1 here, while Unity's Horizontal and
            // Vertical ease towards that value using the axis sensitivity and gravity.
            if (name == "Horizontal") return KeyAxis(KeyCode.RightArrow, KeyCode.D) - KeyAxis(KeyCode.LeftArrow, KeyCode.A);
            if (name == "Vertical") return KeyAxis(KeyCode.UpArrow, KeyCode.W) - KeyAxis(KeyCode.DownArrow, KeyCode.S);
            return 0f;
        }

        static float KeyAxis(KeyCode a, KeyCode b) { return GetKey(a) || GetKey(b) ? 1f : 0f; }

        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

        public static int touchCount { get { return touchList.Count; } }
        public static Touch[] touches { get { return touchList.ToArray(); } }

        public static void ResetInputAxes() { axes.Clear(); held.Clear(); buttons.Clear(); }
    }

    /// <summary>Feeds the stand-in Input from the start program and the tests (not part of Unity's API).</summary>
    public static class InputFeed
    {
        /// <summary>Holds a key down, or lets it go.</summary>
        public static void Key(KeyCode key, bool pressed)
        {
            if (pressed && Input.held.Add(key)) Input.down.Add(key);
            if (!pressed && Input.held.Remove(key)) Input.up.Add(key);
        }

        /// <summary>Presses a key for the next frame only.</summary>
        public static void Tap(KeyCode key) { Key(key, true); Input.releaseAfterFrame.Add(key); }

        public static void Axis(string name, float value) { Input.axes[name] = value; }

        public static void Button(string name, bool pressed) { Input.buttons[name] = pressed; }

        public static void Text(string typed) { Input.inputString += typed; }

        /// <summary>Moves the mouse (screen pixels, origin bottom left) and holds or lets go of its left button.</summary>
        public static void Mouse(float x, float y, bool pressed)
        {
            Input.mousePosition = new Vector3(x, y, 0f);
            Key(KeyCode.Mouse0, pressed);
        }
    }
}
