// Stand-in for PowerUI (HTML UI for Unity): the DOM element, a plain node with attributes, children and an inline
// style, and no rendering. Text is kept as child text nodes (tag "#text").
using System;
using System.Collections.Generic;
using System.Text;
using PowerUI.Css;

namespace PowerUI
{
    public class Element
    {
        internal string tagName;
        /// <summary>The "=value" of a Unity rich-text tag such as &lt;color=#ff0000&gt;.</summary>
        internal string tagValue;
        /// <summary>The decoded text of a text node.</summary>
        internal string text;
        /// <summary>innerHTML as last set or parsed; null once the children changed, and it is then serialized.</summary>
        internal string rawInner = "";
        /// <summary>Set on the root html element of a document.</summary>
        internal Document ownerDoc;

        readonly List<string> attributeOrder = new List<string>();
        readonly Dictionary<string, string> attributes = new Dictionary<string, string>();
        int scrollTopValue;
        InputTag verticalScrollbar;
        ElementStyle styleObject;

        /// <summary>Bumped on every change that can alter stylesheet matching (children, class, id).</summary>
        internal static int generation;
        /// <summary>Bumped when children are added, removed or replaced (which can change the &lt;style&gt; blocks).</summary>
        internal static int structureGeneration;
        internal static Element focusedElement;

        /// <summary>Makes an element from markup such as "&lt;div class='x'&gt;...&lt;/div&gt;". It is not in any
        /// document until it is appended.</summary>
        public Element(string tagHtml)
        {
            tagHtml = tagHtml ?? "";
            var holder = new Element("#holder", 0);
            Html.ParseInto(holder, tagHtml, false);
            Element first = holder.childNodes.Find(c => !c.IsText);
            if (first == null)
            {
                string bare = tagHtml.Trim().Trim('<', '>', '/').Trim();
                bool isName = bare.Length > 0 && bare.IndexOfAny(new[] { ' ', '<', '>', '=', '"', '\'' }) < 0;
                tagName = isName ? bare.ToLowerInvariant() : "div";
                if (!isName) { AdoptChildren(holder); rawInner = tagHtml; }
                return;
            }
            tagName = first.tagName;
            tagValue = first.tagValue;
            foreach (KeyValuePair<string, string> a in first.AttributeList()) SetAttributeInternal(a.Key, a.Value);
            styleObject = first.styleObject;
            if (styleObject != null) styleObject.element = this;
            AdoptChildren(first);
            rawInner = first.rawInner;
        }

        internal Element(string tag, int internalTag) { tagName = tag; }

        internal static Element MakeText(string s) { return new Element(Html.TextTag, 0) { text = s ?? "", rawInner = null }; }

        internal bool IsText { get { return tagName == Html.TextTag; } }

        void AdoptChildren(Element from)
        {
            foreach (Element c in from.childNodes) { c.parentNode = this; childNodes.Add(c); }
            from.childNodes.Clear();
        }

        // ---- tree ----

        public List<Element> childNodes { get; } = new List<Element>();

        public Element parentNode { get; internal set; }

        internal void AddChildInternal(Element child)
        {
            child.parentNode = this;
            childNodes.Add(child);
        }

        public void AppendNewChild(Element child)
        {
            if (child == null || child == this) return;
            if (child.parentNode != null) child.parentNode.removeChild(child);
            AddChildInternal(child);
            ChildrenChanged();
        }

        public void removeChild(Element child)
        {
            if (child == null || !childNodes.Remove(child)) return;
            child.parentNode = null;
            ChildrenChanged();
        }

        void ChildrenChanged()
        {
            rawInner = null;
            AncestorsChanged(true);
        }

        /// <summary>This element's markup changed: the cached innerHTML of every ancestor no longer holds.</summary>
        internal void AncestorsChanged(bool structure, bool matching = true)
        {
            if (structure) structureGeneration++;
            if (structure || matching) generation++;
            for (Element p = parentNode; p != null; p = p.parentNode) p.rawInner = null;
        }

        internal Document OwnerDocument()
        {
            Element e = this;
            while (e.parentNode != null) e = e.parentNode;
            return e.ownerDoc;
        }

        // ---- markup ----

        public string innerHTML
        {
            get
            {
                if (IsText) return Html.EncodeText(text);
                return rawInner ?? Html.SerializeChildren(this);
            }
            set
            {
                if (IsText) { text = value ?? ""; AncestorsChanged(true); return; }
                foreach (Element c in childNodes) c.parentNode = null;
                childNodes.Clear();
                Html.ParseInto(this, value ?? "", ownerDoc == null && parentNode != null && parentNode.ownerDoc != null);
                rawInner = value ?? "";
                AncestorsChanged(true);
            }
        }

        /// <summary>All text inside the element, entities decoded.</summary>
        public string textContent
        {
            get
            {
                if (IsText) return text;
                var sb = new StringBuilder();
                AppendText(this, sb);
                return sb.ToString();
            }
            set
            {
                foreach (Element c in childNodes) c.parentNode = null;
                childNodes.Clear();
                if (!string.IsNullOrEmpty(value)) AddChildInternal(MakeText(value));
                rawInner = Html.EncodeText(value ?? "");
                AncestorsChanged(true);
            }
        }

        static void AppendText(Element e, StringBuilder sb)
        {
            foreach (Element c in e.childNodes)
            {
                if (c.IsText) sb.Append(c.text);
                else AppendText(c, sb);
            }
        }

        // ---- attributes ----

        /// <summary>An attribute such as "value", "onmousedown", "style", "class" or "id"; null when it is not set.
        /// Setting "style" replaces the inline style.</summary>
        public string this[string attribute]
        {
            get
            {
                if (attribute == null) return null;
                attributes.TryGetValue(attribute.ToLowerInvariant(), out string v);
                return v;
            }
            set
            {
                if (attribute == null) return;
                string name = attribute.ToLowerInvariant();
                if (name == "style") style.SetCssText(value ?? "");
                SetAttributeInternal(name, value);
                AncestorsChanged(false, name == "class" || name == "id");
            }
        }

        internal void SetAttributeInternal(string name, string value)
        {
            if (value == null)
            {
                if (attributes.Remove(name)) attributeOrder.Remove(name);
                return;
            }
            if (!attributes.ContainsKey(name)) attributeOrder.Add(name);
            attributes[name] = value;
        }

        internal IEnumerable<KeyValuePair<string, string>> AttributeList()
        {
            foreach (string n in attributeOrder) yield return new KeyValuePair<string, string>(n, attributes[n]);
        }

        public string className { get { return this["class"]; } set { this["class"] = value; } }

        public string value { get { return this["value"]; } set { this["value"] = value; } }

        // ---- queries ----

        /// <summary>The elements, this one included, that carry every one of the given space-separated class names,
        /// in document order.</summary>
        public List<Element> getElementsByClassName(string name)
        {
            var found = new List<Element>();
            string[] wanted = (name ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (wanted.Length > 0) CollectByClass(this, wanted, found);
            return found;
        }

        static void CollectByClass(Element e, string[] wanted, List<Element> found)
        {
            if (e.IsText) return;
            if (e.HasClasses(wanted)) found.Add(e);
            foreach (Element c in e.childNodes) CollectByClass(c, wanted, found);
        }

        internal bool HasClasses(string[] wanted)
        {
            string cls = this["class"];
            if (string.IsNullOrEmpty(cls)) return false;
            string[] have = cls.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            foreach (string w in wanted) if (Array.IndexOf(have, w) < 0) return false;
            return true;
        }

        /// <summary>This element or the first descendant, in document order, with the given id.</summary>
        public Element getElementById(string id)
        {
            if (id == null || IsText) return null;
            if (this["id"] == id) return this;
            foreach (Element c in childNodes)
            {
                Element f = c.getElementById(id);
                if (f != null) return f;
            }
            return null;
        }

        // ---- input and scrolling ----

        /// <summary>There is no mouse over a plain DOM.</summary>
        public bool IsMousedOver() { return false; }

        /// <summary>Whether the element has the input focus (a click on an input or textarea gives it).</summary>
        public bool focused
        {
            get { return focusedElement == this; }
            set
            {
                if (value) focusedElement = this;
                else if (focusedElement == this) focusedElement = null;
            }
        }

        /// <summary>The visible height in pixels: the inline or stylesheet height if it is in pixels, else the
        /// content height.</summary>
        public int scrollHeight
        {
            get
            {
                int? px = ParsePixels(style.height);
                return px ?? contentHeight;
            }
        }

        /// <summary>The height of the content: 20 pixels for each visible line of text inside.</summary>
        public int contentHeight { get { return Layout.LinesOf(this).Count * Layout.LineHeight; } }

        public int scrollTop
        {
            get { return scrollTopValue; }
            set { scrollTopValue = Math.Max(0, value); }
        }

        /// <summary>The element's vertical scrollbar: an input whose children are the up button, the thumb
        /// (childNodes[1]) and the down button. It is not part of the document tree.</summary>
        public InputTag VerticalScrollbar
        {
            get
            {
                if (verticalScrollbar == null)
                {
                    var bar = new Element("input", 0);
                    bar.SetAttributeInternal("type", "scrollbar");
                    bar.SetAttributeInternal("orient", "vertical");
                    bar.AddChildInternal(new Element("scrollup", 0));
                    var thumb = new Element("scrolltab", 0);
                    thumb["style"] = "height:" + Layout.LineHeight + "px;";
                    bar.AddChildInternal(thumb);
                    bar.AddChildInternal(new Element("scrolldown", 0));
                    bar.rawInner = null;
                    verticalScrollbar = new InputTag(bar, this);
                }
                return verticalScrollbar;
            }
        }

        // ---- style ----

        public ElementStyle style
        {
            get { return styleObject ?? (styleObject = new ElementStyle(this)); }
        }

        internal static int? ParsePixels(string s)
        {
            if (string.IsNullOrEmpty(s)) return null;
            int k = 0;
            s = s.Trim();
            while (k < s.Length && (char.IsDigit(s[k]) || s[k] == '.' || (k == 0 && s[k] == '-'))) k++;
            if (k == 0) return null;
            string unit = s.Substring(k).Trim();
            if (unit != "" && unit != "px" && unit != "fpx") return null;
            if (!double.TryParse(s.Substring(0, k), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double v)) return null;
            return (int)v;
        }

        public override string ToString()
        {
            if (IsText) return text;
            var sb = new StringBuilder("<" + tagName);
            foreach (KeyValuePair<string, string> a in AttributeList()) sb.Append(' ').Append(a.Key).Append("=\"").Append(a.Value).Append('"');
            return sb.Append('>').ToString();
        }
    }
}
