// Stand-in for PowerUI (HTML UI for Unity): the CSS side (namespace PowerUI.Css): an element's inline style, its
// computed style with a 3D transform, the round-corner setting, and a small stylesheet reader. Nothing is rendered;
// <style> blocks only feed the values that style properties read back when no inline value is set.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace PowerUI.Css
{
    /// <summary>An element's style. Each property reads the inline value, else the value from the document's
    /// &lt;style&gt; blocks, else "". Setting a property sets the inline value.</summary>
    public class ElementStyle
    {
        internal Element element;
        readonly Dictionary<string, string> inline = new Dictionary<string, string>();
        ComputedStyle computed;
        int cascadeGeneration = -1;
        Dictionary<string, string> cascaded;

        internal ElementStyle(Element element) { this.element = element; }

        public ComputedStyle Computed { get { return computed ?? (computed = new ComputedStyle()); } }

        public string display { get { return Get("display"); } set { Set("display", value); } }
        public string height { get { return Get("height"); } set { Set("height", value); } }
        public string width { get { return Get("width"); } set { Set("width", value); } }
        public string left { get { return Get("left"); } set { Set("left", value); } }
        public string top { get { return Get("top"); } set { Set("top", value); } }
        public string colorOverlay { get { return Get("color-overlay"); } set { Set("color-overlay", value); } }

        internal string Get(string property)
        {
            if (inline.TryGetValue(property, out string v)) return v;
            Dictionary<string, string> fromSheets = Cascaded();
            return fromSheets != null && fromSheets.TryGetValue(property, out v) ? v : "";
        }

        internal void Set(string property, string value)
        {
            if (string.IsNullOrEmpty(value)) inline.Remove(property);
            else inline[property] = value.Trim();
        }

        /// <summary>Replaces the inline declarations with those of a style attribute such as "display:none;top:4px".</summary>
        internal void SetCssText(string css)
        {
            inline.Clear();
            foreach (KeyValuePair<string, string> d in StyleSheet.ParseDeclarations(css)) inline[d.Key] = d.Value;
        }

        Dictionary<string, string> Cascaded()
        {
            if (element == null) return null;
            if (cascadeGeneration == Element.generation) return cascaded;
            cascadeGeneration = Element.generation;
            Document doc = element.OwnerDocument();
            cascaded = doc == null ? null : doc.Sheet().Match(element);
            return cascaded;
        }
    }

    /// <summary>The style as laid out. Only the 3D transform is kept.</summary>
    public class ComputedStyle
    {
        /// <summary>How many times RequestTransform was called (the renderer would rebuild the mesh).</summary>
        internal int transformRequests;

        public Transformation Transform { get; } = new Transformation();

        public void RequestTransform() { transformRequests++; }
    }

    /// <summary>A 3D transform applied to an element after layout.</summary>
    public class Transformation
    {
        public Vector3 Translate { get; set; }
    }

    public static class RoundCorner
    {
        /// <summary>How many segments a rounded corner is drawn with.</summary>
        public static int Resolution = 4;
    }

    /// <summary>The rules of a document's &lt;style&gt; blocks. Selectors are tags, #ids, .classes and *, joined by
    /// descendant (space) or child (&gt;) combinators; a selector with anything else (:hover, [attr], +, ~) is skipped.</summary>
    internal class StyleSheet
    {
        class Compound { public string tag; public List<string> ids = new List<string>(); public List<string> classes = new List<string>(); }

        class Rule
        {
            public List<Compound> parts; // left to right
            public List<char> combinators; // between parts: ' ' or '>'
            public int specificity, order;
            public List<KeyValuePair<string, string>> declarations;
        }

        readonly List<Rule> rules = new List<Rule>();

        internal StyleSheet(string css)
        {
            css = StripComments(css ?? "");
            int i = 0, order = 0, n = css.Length;
            while (i < n)
            {
                int open = css.IndexOf('{', i);
                if (open < 0) break;
                string prelude = css.Substring(i, open - i).Trim();
                int close = MatchingBrace(css, open);
                string body = css.Substring(open + 1, (close < 0 ? n : close) - open - 1);
                i = close < 0 ? n : close + 1;
                // An at-rule block such as @media is skipped whole, together with every rule
                // inside it. Standard CSS instead applies the rules inside an @media block when
                // its media query matches.
                if (prelude.StartsWith("@", StringComparison.Ordinal)) continue;
                List<KeyValuePair<string, string>> decls = ParseDeclarations(body);
                foreach (string sel in prelude.Split(','))
                {
                    Rule r = ParseSelector(sel.Trim());
                    if (r == null) continue;
                    r.order = order++;
                    r.declarations = decls;
                    rules.Add(r);
                }
            }
        }

        static string StripComments(string css)
        {
            var sb = new StringBuilder();
            int i = 0;
            while (i < css.Length)
            {
                int s = css.IndexOf("/*", i, StringComparison.Ordinal);
                if (s < 0) { sb.Append(css, i, css.Length - i); break; }
                sb.Append(css, i, s - i);
                int e = css.IndexOf("*/", s + 2, StringComparison.Ordinal);
                i = e < 0 ? css.Length : e + 2;
            }
            return sb.ToString();
        }

        static int MatchingBrace(string s, int open)
        {
            int depth = 0;
            for (int k = open; k < s.Length; k++)
            {
                if (s[k] == '{') depth++;
                else if (s[k] == '}' && --depth == 0) return k;
            }
            return -1;
        }

        internal static List<KeyValuePair<string, string>> ParseDeclarations(string css)
        {
            var list = new List<KeyValuePair<string, string>>();
            foreach (string part in (css ?? "").Split(';'))
            {
                int colon = part.IndexOf(':');
                if (colon <= 0) continue;
                string name = part.Substring(0, colon).Trim().ToLowerInvariant();
                string value = part.Substring(colon + 1).Trim();
                // Here "!important" is only cut from the value, so the declaration gets no extra
                // weight and still loses to any later or more specific rule. In standard CSS an
                // important declaration beats normal ones.
                int bang = value.IndexOf("!important", StringComparison.OrdinalIgnoreCase);
                if (bang >= 0) value = value.Substring(0, bang).Trim();
                if (name.Length > 0) list.Add(new KeyValuePair<string, string>(name, value));
            }
            return list;
        }

        static Rule ParseSelector(string sel)
        {
            if (sel.Length == 0) return null;
            var r = new Rule { parts = new List<Compound>(), combinators = new List<char>() };
            sel = sel.Replace(">", " > ");
            char pending = ' ';
            foreach (string token in sel.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
            {
                if (token == ">") { if (r.parts.Count == 0) return null; pending = '>'; continue; }
                Compound c = ParseCompound(token);
                if (c == null) return null;
                if (r.parts.Count > 0) r.combinators.Add(pending);
                pending = ' ';
                r.parts.Add(c);
                r.specificity += c.ids.Count * 10000 + c.classes.Count * 100 + (c.tag != null ? 1 : 0);
            }
            return r.parts.Count == 0 || pending == '>' ? null : r;
        }

        static Compound ParseCompound(string token)
        {
            var c = new Compound();
            int i = 0, n = token.Length;
            if (token[0] == '*') i = 1;
            else if (char.IsLetter(token[0]))
            {
                while (i < n && IsIdentChar(token[i])) i++;
                c.tag = token.Substring(0, i).ToLowerInvariant();
            }
            while (i < n)
            {
                char kind = token[i];
                if (kind != '#' && kind != '.') return null;
                int s = ++i;
                while (i < n && IsIdentChar(token[i])) i++;
                if (i == s) return null;
                (kind == '#' ? c.ids : c.classes).Add(token.Substring(s, i - s));
            }
            return c;
        }

        static bool IsIdentChar(char ch) { return char.IsLetterOrDigit(ch) || ch == '-' || ch == '_'; }

        static bool Matches(Compound c, Element e)
        {
            if (e == null || e.IsText) return false;
            if (c.tag != null && c.tag != e.tagName) return false;
            foreach (string id in c.ids) if (e["id"] != id) return false;
            return c.classes.Count == 0 || e.HasClasses(c.classes.ToArray());
        }

        static bool MatchFrom(Rule r, int part, Element e)
        {
            if (!Matches(r.parts[part], e)) return false;
            if (part == 0) return true;
            if (r.combinators[part - 1] == '>') return MatchFrom(r, part - 1, e.parentNode);
            for (Element a = e.parentNode; a != null; a = a.parentNode)
                if (MatchFrom(r, part - 1, a)) return true;
            return false;
        }

        /// <summary>The declarations of all matching rules, later and more specific ones winning.</summary>
        internal Dictionary<string, string> Match(Element e)
        {
            var matched = new List<Rule>();
            foreach (Rule r in rules) if (MatchFrom(r, r.parts.Count - 1, e)) matched.Add(r);
            if (matched.Count == 0) return null;
            matched.Sort((a, b) => a.specificity != b.specificity ? a.specificity.CompareTo(b.specificity) : a.order.CompareTo(b.order));
            var result = new Dictionary<string, string>();
            foreach (Rule r in matched)
                foreach (KeyValuePair<string, string> d in r.declarations) result[d.Key] = d.Value;
            return result;
        }
    }
}
