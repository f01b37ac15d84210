// Stand-in for Unity's GUILayout and GUILayoutUtility (Unity 4 API): the same controls as GUI, placed by a simple
// row/column layout so GetLastRect gives a plausible rect (the Layout event gives (0,0,1,1), as in Unity).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class GUILayout
    {
        class Group
        {
            public Rect rect;
            public bool horizontal;
            public float cursor;
            public float extent;
            public bool area;
        }

        static readonly Stack<Group> groups = new Stack<Group>();
        internal static Rect lastRect = new Rect(0, 0, 1, 1);

        internal static void BeginFrame()
        {
            groups.Clear();
            groups.Push(new Group { rect = new Rect(0, 0, Screen.width, Screen.height) });
            lastRect = new Rect(0, 0, 1, 1);
        }

        static Rect Place(GUIStyle style, string text, GUILayoutOption[] options)
        {
            style = style ?? new GUIStyle();
            Vector2 size = style.CalcSize(new GUIContent(text ?? ""));
            foreach (GUILayoutOption o in options ?? new GUILayoutOption[0])
            {
                if (o.kind == "width" || o.kind == "minwidth") size.x = o.value;
                if (o.kind == "height" || o.kind == "minheight") size.y = o.value;
            }
            return Advance(size);
        }

        static Rect Advance(Vector2 size)
        {
            if (groups.Count == 0) BeginFrame();
            Group g = groups.Peek();
            Rect r = g.horizontal ? new Rect(g.rect.x + g.cursor, g.rect.y, size.x, size.y) : new Rect(g.rect.x, g.rect.y + g.cursor, size.x, size.y);
            g.cursor += g.horizontal ? size.x : size.y;
            g.extent = Mathf.Max(g.extent, g.horizontal ? size.y : size.x);
            lastRect = Event.current.type == EventType.Layout ? new Rect(0, 0, 1, 1) : r;
            // As in Unity, GetLastRect is relative to the area the control is in.
            Group area = groups.FirstOrDefault(a => a.area);
            if (area != null) { lastRect.x -= area.rect.x; lastRect.y -= area.rect.y; }
            return r;
        }

        /// <summary>
        /// Width and height options are ignored for groups here, while Unity applies them; a
        /// group's size comes only from what it contains, measured when End pops it.
        /// </summary>
        static void Begin(bool horizontal, Rect? area, GUILayoutOption[] options)
        {
            if (groups.Count == 0) BeginFrame();
            Group parent = groups.Peek();
            Rect r = area ?? (parent.horizontal ? new Rect(parent.rect.x + parent.cursor, parent.rect.y, 0, 0) : new Rect(parent.rect.x, parent.rect.y + parent.cursor, 0, 0));
            groups.Push(new Group { rect = r, horizontal = horizontal });
        }

        static void End()
        {
            if (groups.Count <= 1) return;
            Group g = groups.Pop();
            Vector2 size = g.horizontal ? new Vector2(g.cursor, g.extent) : new Vector2(g.extent, g.cursor);
            Advance(size);
        }

        public static GUILayoutOption Width(float width) { return new GUILayoutOption("width", width); }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption("height", height); }

        public static void BeginArea(Rect screenRect) { groups.Push(new Group { rect = screenRect, area = true }); }
        public static void EndArea() { if (groups.Count > 1) groups.Pop(); }

        public static void BeginHorizontal(params GUILayoutOption[] options) { Begin(true, null, options); }
        public static void EndHorizontal() { End(); }
        public static void BeginVertical(params GUILayoutOption[] options) { Begin(false, null, options); }
        /// <summary>
        /// The style is ignored here; in Unity it also sets the group's background, padding and
        /// margins.
        /// </summary>
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { Begin(false, null, options); }
        public static void EndVertical() { End(); }

        /// <summary>
        /// Returns the given scroll position unchanged and lays the contents out as a plain
        /// vertical group with no clipping, while Unity returns the position moved by the user's
        /// scrolling.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { Begin(false, null, options); return scrollPosition; }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar, params GUILayoutOption[] options) { return BeginScrollView(scrollPosition, options); }
        public static void EndScrollView() { End(); }

        public static void Space(float pixels) { Advance(new Vector2(pixels, pixels)); }
        /// <summary>
        /// Takes no space here, while Unity shares the group's leftover room among its flexible
        /// spaces.
        /// </summary>
        public static void FlexibleSpace() { }

        public static void Label(string text, params GUILayoutOption[] options) { GUI.Label(Place(null, text, options), text); }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { GUI.Label(Place(style, text, options), text); }

        public static bool Button(string text, params GUILayoutOption[] options) { return GUI.Button(Place(null, text, options), text); }
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return GUI.Button(Place(style, text, options), text); }
        public static bool RepeatButton(string text, GUIStyle style, params GUILayoutOption[] options) { return GUI.RepeatButton(Place(style, text, options), text); }

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return GUI.Toggle(Place(null, text, options), value, text); }

        public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options) { return GUI.TextField(Place(style, text, options), text); }
        public static string PasswordField(string password, char maskChar, GUIStyle style, params GUILayoutOption[] options) { return GUI.PasswordField(Place(style, password, options), password, maskChar); }
        public static string TextArea(string text, params GUILayoutOption[] options) { return GUI.TextArea(Place(null, text, options), text); }

        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) { return GUI.HorizontalSlider(Place(null, "", options), value, leftValue, rightValue); }
    }

    public static class GUILayoutUtility
    {
        public static Rect GetLastRect() { return GUILayout.lastRect; }
    }
}
