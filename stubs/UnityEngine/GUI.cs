// Stand-in for Unity's immediate-mode GUI (Unity 4 API): GUI, GUILayout, GUIUtility, GUILayoutUtility, Event.
// Nothing is rendered. Each frame runs OnGUI for Layout, then for the input events, then for Repaint; in the Repaint pass
// every label, button, toggle and text field is recorded with its text and control name (GUI.screen), so the start
// program can print the screen as text. A click (GUI.Click) or typed text (GUI.Type) aimed at a control by its text or
// its control name is delivered in the input pass; a click's text matches ignoring case unless a control shows it exactly.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, DragUpdated = 9, DragPerform = 10, Ignore = 11, Used = 12 }

    public enum EventModifiers { None = 0, Shift = 1, Control = 2, Alt = 4, Command = 8 }

    public class Event
    {
        public EventType type;
        public KeyCode keyCode;
        public char character;
        public Vector2 mousePosition;
        public int button;
        public EventModifiers modifiers;
        public static Event current { get; internal set; } = new Event { type = EventType.Layout };
        public bool shift { get { return (modifiers & EventModifiers.Shift) != 0; } }
        public bool control { get { return (modifiers & EventModifiers.Control) != 0; } }
        public bool alt { get { return (modifiers & EventModifiers.Alt) != 0; } }
        public bool isKey { get { return type == EventType.KeyDown || type == EventType.KeyUp; } }
        public bool isMouse { get { return type <= EventType.MouseDrag; } }
        public void Use() { type = EventType.Used; }
    }

    /// <summary>One control drawn in the last frame (not part of Unity's API).</summary>
    public class ScreenItem
    {
        public string kind, text, controlName;
        public Rect rect;

        public override string ToString()
        {
            string n = string.IsNullOrEmpty(controlName) ? "" : " <" + controlName + ">";
            switch (kind)
            {
                case "label": return text;
                case "field": return "[field" + n + "] " + text;
                default: return "[" + kind + n + "] " + text;
            }
        }
    }

    public static class GUI
    {
        public static Color color = Color.white, backgroundColor = Color.white, contentColor = Color.white;
        public static bool enabled = true, changed;
        public static int depth;
        public static string tooltip = "";
        static GUISkin currentSkin;
        static string nextControlName, focusedControl = "";
        static List<ScreenItem> recording;
        static string clickTarget, typeTarget, typeText;
        static bool exactClick; // a control in the Layout pass shows the click's text exactly (case and all)
        static readonly Stack<Vector2> groupOffsets = new Stack<Vector2>();

        /// <summary>The controls drawn in the last frame, in drawing order (not part of Unity's API).</summary>
        public static List<ScreenItem> screen { get; private set; } = new List<ScreenItem>();

        /// <summary>Whether the last Click or Type found its control (not part of Unity's API).</summary>
        public static bool lastInputDelivered { get; private set; }

        public static GUISkin skin
        {
            get { return currentSkin ?? (currentSkin = new GUISkin()); }
            set { currentSkin = value; }
        }

        /// <summary>Clicks the button, toggle or grid cell shown with this text or control name in the next frame; its text
        /// matches ignoring case unless a control shows it exactly.</summary>
        public static void Click(string target) { clickTarget = target; exactClick = lastInputDelivered = false; }

        /// <summary>Types text into the field with this control name (or showing this text) in the next frame.</summary>
        public static void Type(string target, string text) { typeTarget = target; typeText = text; lastInputDelivered = false; }

        internal static void ResetAll()
        {
            screen = new List<ScreenItem>();
            clickTarget = typeTarget = null;
            focusedControl = "";
            currentSkin = null;
        }

        internal static void RunFrame(List<MonoBehaviour> guis)
        {
            RunPass(guis, new Event { type = EventType.Layout });
            if (clickTarget != null || typeTarget != null)
            {
                RunPass(guis, new Event { type = EventType.MouseUp });
                clickTarget = typeTarget = null;
            }
            foreach (KeyCode k in Input.down.ToArray())
                RunPass(guis, new Event { type = EventType.KeyDown, keyCode = k, character = k == KeyCode.Return ? '\n' : '\0' });
            recording = new List<ScreenItem>();
            RunPass(guis, new Event { type = EventType.Repaint });
            screen = recording;
            recording = null;
        }

        static void RunPass(List<MonoBehaviour> guis, Event e)
        {
            foreach (MonoBehaviour mb in guis)
            {
                if (mb.destroyed || !mb.enabled || !mb.gameObject.activeInHierarchy) continue;
                Event.current = e;
                color = backgroundColor = contentColor = Color.white;
                enabled = true;
                currentSkin = null;
                groupOffsets.Clear();
                GUILayout.BeginFrame();
                Engine.CallMessage(mb, "OnGUI", null);
            }
        }

        internal static string PlainText(string s) { return s == null ? "" : Regex.Replace(s, "<[^>]*>", ""); }

        static bool Matches(string target, string text, string name)
        {
            if (target == null) return false;
            return (!string.IsNullOrEmpty(name) && name == target)
                || string.Equals(PlainText(text).Trim(), target.Trim(), exactClick ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Records a control and says whether the pending click is aimed at it.</summary>
        internal static bool Control(string kind, string text, Rect rect)
        {
            string name = nextControlName;
            nextControlName = null;
            if (recording != null && (text.Length > 0 || kind != "label"))
                recording.Add(new ScreenItem { kind = kind, text = PlainText(text).Trim(), controlName = name, rect = Offset(rect) });
            if (Event.current.type == EventType.Layout && kind != "label" && clickTarget != null && PlainText(text).Trim() == clickTarget.Trim()) exactClick = true;
            if (Event.current.type != EventType.MouseUp || !enabled || kind == "label" || !Matches(clickTarget, text, name)) return false;
            clickTarget = null;
            lastInputDelivered = true;
            if (name != null) focusedControl = name;
            changed = true;
            return true;
        }

        internal static string Field(string kind, string text, Rect rect)
        {
            string name = nextControlName;
            if (Event.current.type == EventType.MouseUp && enabled && typeTarget != null && (name == typeTarget || (name == null && text == typeTarget)))
            {
                text = typeText;
                typeTarget = null;
                lastInputDelivered = true;
                if (name != null) focusedControl = name;
                changed = true;
            }
            Control(kind, kind == "password" ? new string('*', text.Length) : text, rect);
            return text;
        }

        static Rect Offset(Rect r)
        {
            foreach (Vector2 o in groupOffsets) { r.x += o.x; r.y += o.y; }
            return r;
        }

        public static void SetNextControlName(string name) { nextControlName = name; }
        public static string GetNameOfFocusedControl() { return focusedControl; }
        public static void FocusControl(string name) { focusedControl = name ?? ""; }
        public static void FocusWindow(int windowID) { }
        public static void BringWindowToFront(int windowID) { }

        public static void Label(Rect position, string text) { Control("label", text, position); }
        public static void Label(Rect position, string text, GUIStyle style) { Control("label", text, position); }
        public static void Label(Rect position, Texture image) { }
        public static void Label(Rect position, Texture image, GUIStyle style) { }
        public static void Label(Rect position, GUIContent content) { Control("label", content.text, position); }
        public static void Label(Rect position, GUIContent content, GUIStyle style) { Control("label", content.text, position); }

        public static void Box(Rect position, string text) { Control("label", text, position); }
        public static void Box(Rect position, string text, GUIStyle style) { Control("label", text, position); }
        public static void Box(Rect position, Texture image) { }
        public static void Box(Rect position, Texture image, GUIStyle style) { }
        public static void Box(Rect position, GUIContent content, GUIStyle style) { Control("label", content.text, position); }

        public static bool Button(Rect position, string text) { return Control("button", text, position); }
        public static bool Button(Rect position, string text, GUIStyle style) { return Control("button", text, position); }
        public static bool Button(Rect position, Texture image) { return Control("button", image == null ? "" : image.name, position); }
        public static bool Button(Rect position, Texture image, GUIStyle style) { return Control("button", image == null ? "" : image.name, position); }
        public static bool Button(Rect position, GUIContent content) { return Control("button", content.text, position); }
        public static bool Button(Rect position, GUIContent content, GUIStyle style) { return Control("button", content.text, position); }
        public static bool RepeatButton(Rect position, string text) { return Control("button", text, position); }
        public static bool RepeatButton(Rect position, string text, GUIStyle style) { return Control("button", text, position); }
        public static bool RepeatButton(Rect position, Texture image, GUIStyle style) { return Control("button", image == null ? "" : image.name, position); }

        public static bool Toggle(Rect position, bool value, string text) { return Control(value ? "toggle on" : "toggle off", text, position) ? !value : value; }
        public static bool Toggle(Rect position, bool value, string text, GUIStyle style) { return Toggle(position, value, text); }
        public static bool Toggle(Rect position, bool value, GUIContent content, GUIStyle style) { return Toggle(position, value, content.text); }
        public static bool Toggle(Rect position, bool value, Texture image, GUIStyle style) { return Toggle(position, value, image == null ? "" : image.name); }

        public static string TextField(Rect position, string text) { return Field("field", text ?? "", position); }
        public static string TextField(Rect position, string text, int maxLength) { return Field("field", text ?? "", position); }
        public static string TextField(Rect position, string text, GUIStyle style) { return Field("field", text ?? "", position); }
        public static string TextField(Rect position, string text, int maxLength, GUIStyle style) { return Field("field", text ?? "", position); }
        public static string PasswordField(Rect position, string password, char maskChar) { return Field("password", password ?? "", position); }
        public static string PasswordField(Rect position, string password, char maskChar, GUIStyle style) { return Field("password", password ?? "", position); }
        public static string PasswordField(Rect position, string password, char maskChar, int maxLength, GUIStyle style) { return Field("password", password ?? "", position); }
        public static string TextArea(Rect position, string text) { return Field("field", text ?? "", position); }
        public static string TextArea(Rect position, string text, GUIStyle style) { return Field("field", text ?? "", position); }
        public static string TextArea(Rect position, string text, int maxLength, GUIStyle style) { return Field("field", text ?? "", position); }

        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
        {
            string s = Field("slider", value.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture), position);
            return float.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float v) ? Mathf.Clamp(v, Mathf.Min(leftValue, rightValue), Mathf.Max(leftValue, rightValue)) : value;
        }

        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue, GUIStyle slider, GUIStyle thumb) { return HorizontalSlider(position, value, leftValue, rightValue); }
        public static float VerticalSlider(Rect position, float value, float topValue, float bottomValue) { return HorizontalSlider(position, value, topValue, bottomValue); }
        public static float VerticalScrollbar(Rect position, float value, float size, float topValue, float bottomValue) { return value; }
        public static float VerticalScrollbar(Rect position, float value, float size, float topValue, float bottomValue, GUIStyle style) { return value; }
        public static float HorizontalScrollbar(Rect position, float value, float size, float leftValue, float rightValue) { return value; }

        public static int Toolbar(Rect position, int selected, string[] texts) { return Grid(position, selected, texts); }
        public static int Toolbar(Rect position, int selected, string[] texts, GUIStyle style) { return Grid(position, selected, texts); }
        public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount) { return Grid(position, selected, texts); }
        public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount, GUIStyle style) { return Grid(position, selected, texts); }

        static int Grid(Rect position, int selected, string[] texts)
        {
            for (int i = 0; i < texts.Length; i++)
                if (Control(i == selected ? "selected" : "button", texts[i], position)) selected = i;
            return selected;
        }

        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect) { }
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { }

        public static void BeginGroup(Rect position) { groupOffsets.Push(new Vector2(position.x, position.y)); }
        public static void BeginGroup(Rect position, GUIStyle style) { BeginGroup(position); }
        public static void EndGroup() { if (groupOffsets.Count > 0) groupOffsets.Pop(); }

        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) { BeginGroup(position); return scrollPosition; }
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical) { return BeginScrollView(position, scrollPosition, viewRect); }
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar) { return BeginScrollView(position, scrollPosition, viewRect); }
        public static void EndScrollView() { EndGroup(); }
        public static void EndScrollView(bool handleScrollWheel) { EndGroup(); }

        public delegate void WindowFunction(int id);

        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            Control("label", text, clientRect);
            BeginGroup(clientRect);
            func(id);
            EndGroup();
            return clientRect;
        }

        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style) { return Window(id, clientRect, func, text); }
        public static Rect ModalWindow(int id, Rect clientRect, WindowFunction func, string text) { return Window(id, clientRect, func, text); }
        public static void DragWindow() { }
        public static void DragWindow(Rect position) { }
    }

    public static class GUIUtility
    {
        public static int hotControl, keyboardControl;
        static int nextID;
        public static int GetControlID(FocusType focus) { return ++nextID; }
        public static int GetControlID(int hint, FocusType focus) { return ++nextID; }
        public static Vector2 ScreenToGUIPoint(Vector2 screenPoint) { return screenPoint; }
        public static Vector2 GUIToScreenPoint(Vector2 guiPoint) { return guiPoint; }
        public static void ExitGUI() { }
    }

    public enum FocusType { Native, Keyboard, Passive }
}
