// Stand-in for Unity's immediate-mode GUI (Unity 4 API): GUI, GUILayout, GUILayoutUtility, Event.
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
    public enum EventType { MouseUp = 1, KeyDown = 4, Repaint = 7, Layout = 8 }

    public class Event
    {
        public EventType type;
        public KeyCode keyCode;
        public char character;
        public static Event current { get; internal set; } = new Event { type = EventType.Layout };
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
        static GUISkin currentSkin;
        static string nextControlName;
        static List<ScreenItem> recording;
        static string clickTarget, typeTarget, typeText;
        static bool exactClick; // a control in the Layout pass shows the click's text exactly (case and all)
        static int clickSkip; // matching controls the click passes over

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
        /// matches ignoring case unless a control shows it exactly. "TEXT#N" clicks the Nth control that matches.</summary>
        public static void Click(string target)
        {
            Match nth = Regex.Match(target, "^(.+)#([0-9]+)$");
            clickSkip = nth.Success ? int.Parse(nth.Groups[2].Value) - 1 : 0;
            clickTarget = nth.Success ? nth.Groups[1].Value : target;
            exactClick = lastInputDelivered = false;
        }

        /// <summary>Types text into the field with this control name (or showing this text) in the next frame.</summary>
        public static void Type(string target, string text) { typeTarget = target; typeText = text; lastInputDelivered = false; }

        internal static void ResetAll()
        {
            screen = new List<ScreenItem>();
            clickTarget = typeTarget = null;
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
                recording.Add(new ScreenItem { kind = kind, text = PlainText(text).Trim(), controlName = name, rect = rect });
            if (Event.current.type == EventType.Layout && kind != "label" && clickTarget != null && PlainText(text).Trim() == clickTarget.Trim()) exactClick = true;
            if (Event.current.type != EventType.MouseUp || !enabled || kind == "label" || !Matches(clickTarget, text, name)) return false;
            if (clickSkip-- > 0) return false;
            clickTarget = null;
            lastInputDelivered = true;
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
                changed = true;
            }
            Control(kind, kind == "password" ? new string('*', text.Length) : text, rect);
            return text;
        }

        public static void SetNextControlName(string name) { nextControlName = name; }
        public static void FocusControl(string name) { }

        public static void Label(Rect position, string text) { Control("label", text, position); }
        public static void Label(Rect position, string text, GUIStyle style) { Control("label", text, position); }

        public static bool Button(Rect position, string text) { return Control("button", text, position); }
        public static bool Button(Rect position, string text, GUIStyle style) { return Control("button", text, position); }
        public static bool RepeatButton(Rect position, string text) { return Control("button", text, position); }
        public static bool RepeatButton(Rect position, string text, GUIStyle style) { return Control("button", text, position); }

        public static bool Toggle(Rect position, bool value, string text) { return Control(value ? "toggle on" : "toggle off", text, position) ? !value : value; }

        public static string TextField(Rect position, string text) { return Field("field", text ?? "", position); }
        public static string PasswordField(Rect position, string password, char maskChar) { return Field("password", password ?? "", position); }
        public static string TextArea(Rect position, string text) { return Field("field", text ?? "", position); }

        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
        {
            string s = Field("slider", value.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture), position);
            return float.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float v) ? Mathf.Clamp(v, Mathf.Min(leftValue, rightValue), Mathf.Max(leftValue, rightValue)) : value;
        }

        public static float VerticalScrollbar(Rect position, float value, float size, float topValue, float bottomValue) { return value; }

        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }
    }
}
