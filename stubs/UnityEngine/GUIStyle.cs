// Stand-in for Unity's IMGUI style types (Unity 4 API): GUIStyle, GUIStyleState, RectOffset, GUIContent, GUISkin,
// GUILayoutOption and their enums. Plain data holders; nothing is rendered.
namespace UnityEngine
{
    /// <summary>
    /// Unity's TextAnchor also has LowerCenter and LowerRight; this stub stops at LowerLeft.
    /// </summary>
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft }
    public enum TextClipping { Overflow, Clip }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum ImagePosition { ImageLeft, ImageAbove, ImageOnly, TextOnly }
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int horizontal { get { return left + right; } }
        public int vertical { get { return top + bottom; } }
    }

    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor = Color.black;
    }

    public class GUIStyle
    {
        public string name = "";
        public Font font;
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public TextClipping clipping;
        public ImagePosition imagePosition;
        public bool wordWrap, richText = true, stretchWidth = true, stretchHeight;
        public float fixedWidth, fixedHeight;
        public Vector2 contentOffset;
        public RectOffset padding = new RectOffset(), margin = new RectOffset(), border = new RectOffset(), overflow = new RectOffset();
        public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState(), focused = new GUIStyleState();
        public GUIStyleState onNormal = new GUIStyleState(), onHover = new GUIStyleState(), onActive = new GUIStyleState(), onFocused = new GUIStyleState();

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            name = other.name; font = other.font; fontSize = other.fontSize; fontStyle = other.fontStyle;
            alignment = other.alignment; clipping = other.clipping; imagePosition = other.imagePosition;
            wordWrap = other.wordWrap; richText = other.richText; stretchWidth = other.stretchWidth; stretchHeight = other.stretchHeight;
            fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight; contentOffset = other.contentOffset;
            padding = Copy(other.padding); margin = Copy(other.margin); border = Copy(other.border); overflow = Copy(other.overflow);
            normal = Copy(other.normal); hover = Copy(other.hover); active = Copy(other.active); focused = Copy(other.focused);
            onNormal = Copy(other.onNormal); onHover = Copy(other.onHover); onActive = Copy(other.onActive); onFocused = Copy(other.onFocused);
        }

        static RectOffset Copy(RectOffset o) { return new RectOffset(o.left, o.right, o.top, o.bottom); }
        static GUIStyleState Copy(GUIStyleState s) { return new GUIStyleState { background = s.background, textColor = s.textColor }; }

        public static GUIStyle none { get { return new GUIStyle(); } }

        // Unity's default font (Arial) spaces its lines at about 1.15 times the font size.
        public float lineHeight { get { return (fontSize > 0 ? fontSize : 14) * 1.15f; } }

        /// <summary>A rough text size: the stand-in has no fonts.</summary>
        public Vector2 CalcSize(GUIContent content)
        {
            string text = GUI.PlainText(content == null ? "" : content.text);
            // Each character counts as 0.6 of the font size, so "Hello" at the default size 14 is
            // 5 × 14 × 0.6 = 42 wide plus padding, while Unity measures the real glyphs of the
            // font.
            float w = fixedWidth > 0 ? fixedWidth : text.Length * (fontSize > 0 ? fontSize : 14) * 0.6f + padding.horizontal;
            float h = fixedHeight > 0 ? fixedHeight : lineHeight + padding.vertical;
            return new Vector2(w, h);
        }
    }

    public class GUIContent
    {
        public string text = "";

        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
    }

    /// <summary>
    /// Only the box style exists here; Unity's GUISkin also carries label, button, textField and
    /// the other control styles.
    /// </summary>
    public class GUISkin : ScriptableObject
    {
        public GUIStyle box = new GUIStyle();
    }

    public sealed class GUILayoutOption
    {
        internal readonly string kind;
        internal readonly float value;
        internal GUILayoutOption(string kind, float value) { this.kind = kind; this.value = value; }
    }

    public class ScriptableObject : Object { }
}
