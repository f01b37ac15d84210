// Stand-in for PowerUI (HTML UI for Unity): the UI entry point and its small types (ResolutionInfo, Renderman,
// UIEvent, FormData, InputTag). A plain DOM with no rendering: ScreenText reads the visible text and Click fires an
// element's handlers, for the start program and the tests.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PowerUI
{
    public static class UI
    {
        static Renderman renderer;
        static readonly List<Element> pendingMouseUps = new List<Element>();

        static UI() { Engine.FrameHooks += ReleaseMouse; }

        /// <summary>The document; null until Start.</summary>
        public static Document document { get; private set; }

        public static ResolutionInfo Resolution { get; set; } = new ResolutionInfo(1f);

        public static FilterMode TextFilterMode { get; set; } = FilterMode.Bilinear;

        /// <summary>Document updates per second, as set by SetRate.</summary>
        internal static int Rate { get; private set; } = 30;

        /// <summary>How many times RedrawNow was called since Start.</summary>
        internal static int Redraws { get; private set; }

        /// <summary>Starts the UI with a fresh empty document.</summary>
        public static void Start()
        {
            document = new Document();
            renderer = new Renderman();
            Element.focusedElement = null;
            Redraws = 0;
        }

        public static void SetRate(int updatesPerSecond) { Rate = updatesPerSecond; }

        public static Renderman GetRenderer() { return renderer ?? (renderer = new Renderman()); }

        /// <summary>Nothing is drawn; this only counts the request.</summary>
        public static void RedrawNow() { Redraws++; }

        /// <summary>Drops the document and settings (the engine's Reset calls this).</summary>
        public static void Reset()
        {
            document = null;
            renderer = null;
            Resolution = new ResolutionInfo(1f);
            TextFilterMode = FilterMode.Bilinear;
            Rate = 30;
            Redraws = 0;
            Element.focusedElement = null;
            pendingMouseUps.Clear();
            PowerUI.Css.RoundCorner.Resolution = 4;
        }

        /// <summary>The visible text of the document, one line per block of text (a &lt;br&gt; starts a new line),
        /// tags and entities removed and whitespace collapsed. Elements inside one whose display is "none", and
        /// &lt;style&gt;/&lt;script&gt; blocks, are left out. Not part of PowerUI.</summary>
        public static List<string> ScreenText()
        {
            if (document == null || Layout.Hidden(document.html)) return new List<string>();
            return Layout.LinesOf(document.html);
        }

        /// <summary>Clicks the first visible element whose id equals target, else whose value attribute equals it
        /// (ignoring case), else whose own text equals it (ignoring case; the innermost such element); an exact match
        /// (case and all) wins over one that only ignores case. Among these, one that handles the click itself (a
        /// mouse handler, a form, a submit button in a form) goes first. An element with no handler passes the click
        /// to its nearest ancestor with a mouse handler; a text input, textarea or select takes the focus instead.
        /// Fires onmousedown and onclick, and a form's onsubmit when the click is on the form or on a submit button
        /// in it; onmouseup fires on the next frame, so the button is held down for one frame. False if no element
        /// matched.
        /// Not part of PowerUI.</summary>
        public static bool Click(string target)
        {
            if (document == null || target == null) return false;
            List<Element> visible = Layout.VisibleElements(document.html);
            string wanted = Layout.Collapse(target);
            var matches = new List<Element>();
            matches.AddRange(visible.FindAll(e => e["id"] == target));
            matches.AddRange(visible.FindAll(e => e["value"] != null && string.Equals(e["value"], target, StringComparison.OrdinalIgnoreCase)));
            if (wanted.Length > 0)
            {
                // The text of inline children counts as the parent's too; the innermost element showing it is meant.
                List<Element> byText = visible.FindAll(e => string.Equals(Layout.OwnText(e), wanted, StringComparison.OrdinalIgnoreCase));
                matches.AddRange(byText.FindAll(e => !byText.Exists(o => o != e && IsInside(o, e))));
            }
            if (matches.Count == 0) return false;
            List<Element> exact = matches.FindAll(e => e["id"] == target || e["value"] == target || Layout.OwnText(e) == wanted);
            if (exact.Count > 0) matches = exact;

            // An element that handles the click itself wins over one that only passes it up.
            Element hit = matches.Find(Events.HandlesClick) ?? matches[0];
            Element clicked = hit;
            if (!Events.HandlesClick(hit) && !Events.TakesFocus(hit))
            {
                clicked = hit.parentNode;
                while (clicked != null && !Events.HasMouseHandler(clicked)) clicked = clicked.parentNode;
                if (clicked == null) clicked = hit;
            }

            if (Events.TakesFocus(hit)) hit.focused = true;
            else Element.focusedElement = null;

            Events.Run(clicked, "onmousedown", new UIEvent(clicked, "mousedown"));
            pendingMouseUps.Add(clicked);
            Events.Run(clicked, "onclick", new UIEvent(clicked, "click"));
            Element form = Events.FormSubmittedBy(clicked);
            if (form != null) Events.Run(form, "onsubmit", new FormData(form));
            return true;
        }

        static void ReleaseMouse()
        {
            Element[] ups = pendingMouseUps.ToArray();
            pendingMouseUps.Clear();
            foreach (Element e in ups) Events.Run(e, "onmouseup", new UIEvent(e, "mouseup"));
        }

        static bool IsInside(Element inner, Element outer)
        {
            for (Element p = inner.parentNode; p != null; p = p.parentNode) if (p == outer) return true;
            return false;
        }
    }

    public class ResolutionInfo
    {
        internal readonly float ratio;

        /// <summary>A UI scale: 1 is one CSS pixel per screen pixel.</summary>
        public ResolutionInfo(float ratio) { this.ratio = ratio; }
    }

    /// <summary>The renderer of the document. Nothing is drawn.</summary>
    public class Renderman
    {
        internal Renderman() { }

        /// <summary>The point in the UI's world space for a screen pixel. With no camera here, world units are
        /// pixels: the result is (x, y, z).</summary>
        public Vector3 PixelToWorldUnit(float x, float y, float z) { return new Vector3(x, y, z); }
    }

    /// <summary>A mouse event delivered to an element's handler.</summary>
    public class UIEvent
    {
        internal readonly string type;

        internal UIEvent(Element target, string type)
        {
            this.target = target;
            this.type = type;
        }

        /// <summary>The element the event happened on.</summary>
        public Element target { get; }
    }

    /// <summary>The fields of a submitted form: name to value of each named input, textarea or select.</summary>
    public class FormData
    {
        internal readonly Dictionary<string, string> fields = new Dictionary<string, string>();
        internal readonly Element form;

        internal FormData(Element form)
        {
            this.form = form;
            Collect(form);
        }

        void Collect(Element e)
        {
            foreach (Element c in e.childNodes)
            {
                if (c.IsText) continue;
                string name = c["name"];
                if (!string.IsNullOrEmpty(name) && (c.tagName == "input" || c.tagName == "textarea" || c.tagName == "select"))
                    fields[name] = c.tagName == "textarea" && c["value"] == null ? c.textContent : c["value"] ?? "";
                Collect(c);
            }
        }
    }

    /// <summary>The handler of an input tag; here only the vertical scrollbar of a scrolling element.</summary>
    public class InputTag
    {
        internal readonly Element owner;

        internal InputTag(Element element, Element owner)
        {
            Element = element;
            this.owner = owner;
        }

        /// <summary>The input element itself.</summary>
        public Element Element;
    }
}
