// Stand-in for PowerUI (HTML UI for Unity): the tolerant HTML parser and serializer behind innerHTML.
// It reads what the game generates: nested tags, attributes with double, single or no quotes, self-closing and void
// tags, text with entities, <style>/<script> blocks as raw text, comments, and Unity rich-text tags such as
// <color=#ff0000> or <size=20> (kept as inline elements with their "=value").
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace PowerUI
{
    internal static class Html
    {
        internal const string TextTag = "#text";

        internal static readonly HashSet<string> VoidTags = new HashSet<string>
        {
            "br", "img", "input", "hr", "meta", "link", "area", "base", "col", "embed", "param", "source", "track", "wbr",
        };

        internal static readonly HashSet<string> RawTextTags = new HashSet<string> { "style", "script" };

        /// <summary>Tags laid out inline: their text joins the text line of the enclosing block.</summary>
        internal static readonly HashSet<string> InlineTags = new HashSet<string>
        {
            "a", "abbr", "b", "big", "cite", "code", "em", "font", "i", "label", "small", "span", "strong", "sub", "sup",
            "u", "s", "strike", "tt", "color", "size", "material", "quad", "img",
        };

        /// <summary>Parses the markup and appends the nodes it makes to parent. Each element closed by its end tag
        /// remembers its inner source, so its innerHTML reads back exactly. With documentBody, html/head/body tags
        /// are dropped and their content goes straight into parent.</summary>
        internal static void ParseInto(Element parent, string src, bool documentBody)
        {
            src = src ?? "";
            var open = new List<Element>();
            var contentStart = new List<int>();
            var text = new StringBuilder();
            int n = src.Length, i = 0;
            Element Current() { return open.Count > 0 ? open[open.Count - 1] : parent; }
            void FlushText()
            {
                if (text.Length == 0) return;
                Current().AddChildInternal(Element.MakeText(WebUtility.HtmlDecode(text.ToString())));
                text.Clear();
            }
            void Pop(int index, int closeTagStart)
            {
                for (int k = open.Count - 1; k >= index; k--)
                {
                    Element e = open[k];
                    if (k == index && closeTagStart >= 0) e.rawInner = src.Substring(contentStart[k], closeTagStart - contentStart[k]);
                    TrimWhitespace(e);
                    open.RemoveAt(k);
                    contentStart.RemoveAt(k);
                }
            }

            while (i < n)
            {
                char c = src[i];
                if (c != '<' || i + 1 >= n) { text.Append(c); i++; continue; }
                char d = src[i + 1];
                if (d == '!' || d == '?')
                {
                    FlushText();
                    int end = string.CompareOrdinal(src, i, "<!--", 0, 4) == 0 ? src.IndexOf("-->", i + 4, StringComparison.Ordinal) : src.IndexOf('>', i);
                    i = end < 0 ? n : end + (src[end] == '-' ? 3 : 1);
                    continue;
                }
                if (d == '/')
                {
                    int j = i + 2;
                    while (j < n && IsNameChar(src[j])) j++;
                    int end = src.IndexOf('>', j);
                    if (j == i + 2 || end < 0) { text.Append(c); i++; continue; }
                    string name = src.Substring(i + 2, j - i - 2).ToLowerInvariant();
                    FlushText();
                    for (int k = open.Count - 1; k >= 0; k--)
                        if (open[k].tagName == name) { Pop(k, i); break; }
                    i = end + 1;
                    continue;
                }
                if (!char.IsLetter(d) || !TryReadOpenTag(src, i, out Element el, out bool selfClosing, out int after))
                {
                    text.Append(c); i++; continue;
                }
                FlushText();
                i = after;
                if (documentBody && (el.tagName == "html" || el.tagName == "head" || el.tagName == "body")) continue;
                Current().AddChildInternal(el);
                if (selfClosing || VoidTags.Contains(el.tagName))
                {
                    el.rawInner = "";
                    continue;
                }
                if (RawTextTags.Contains(el.tagName))
                {
                    int close = IndexOfCloseTag(src, i, el.tagName);
                    string raw = src.Substring(i, (close < 0 ? n : close) - i);
                    if (raw.Length > 0) el.AddChildInternal(Element.MakeText(raw));
                    el.rawInner = raw;
                    i = close < 0 ? n : Math.Max(close, src.IndexOf('>', close) + 1);
                    continue;
                }
                open.Add(el);
                contentStart.Add(i);
            }
            FlushText();
            Pop(0, -1);
            TrimWhitespace(parent);
        }

        /// <summary>Drops whitespace-only text at the edges of a block or next to a block element, as layout would.</summary>
        static void TrimWhitespace(Element e)
        {
            List<Element> kids = e.childNodes;
            for (int k = kids.Count - 1; k >= 0; k--)
            {
                Element t = kids[k];
                if (!t.IsText || !IsBlank(t.text)) continue;
                bool edge = (k == 0 || k == kids.Count - 1) && !InlineTags.Contains(e.tagName);
                bool nextToBlock = (k > 0 && IsBlockLike(kids[k - 1])) || (k < kids.Count - 1 && IsBlockLike(kids[k + 1]));
                if (edge || nextToBlock)
                {
                    kids.RemoveAt(k);
                    t.parentNode = null;
                }
            }
        }

        static bool IsBlockLike(Element e) { return !e.IsText && !InlineTags.Contains(e.tagName) && e.tagName != "br"; }

        static bool IsBlank(string s)
        {
            foreach (char ch in s) if (ch != ' ' && ch != '\t' && ch != '\r' && ch != '\n') return false;
            return true;
        }

        static bool IsNameChar(char c) { return char.IsLetterOrDigit(c) || c == '-' || c == '_' || c == ':'; }

        static int IndexOfCloseTag(string src, int from, string tag)
        {
            string needle = "</" + tag;
            int k = from;
            while (true)
            {
                k = src.IndexOf(needle, k, StringComparison.OrdinalIgnoreCase);
                if (k < 0) return -1;
                int after = k + needle.Length;
                if (after >= src.Length || !IsNameChar(src[after])) return k;
                k = after;
            }
        }

        /// <summary>Reads "&lt;name[=value] attr=... [/]&gt;" at i. False when the tag never closes.</summary>
        static bool TryReadOpenTag(string src, int i, out Element el, out bool selfClosing, out int after)
        {
            el = null; selfClosing = false; after = i;
            int n = src.Length, j = i + 1;
            while (j < n && !char.IsWhiteSpace(src[j]) && src[j] != '>' && src[j] != '/' && src[j] != '=') j++;
            el = new Element(src.Substring(i + 1, j - i - 1).ToLowerInvariant(), 0);
            if (j < n && src[j] == '=')
            {
                j++;
                el.tagValue = ReadValue(src, ref j);
            }
            while (true)
            {
                while (j < n && char.IsWhiteSpace(src[j])) j++;
                if (j >= n) return false;
                if (src[j] == '>') { after = j + 1; return true; }
                if (src[j] == '/')
                {
                    if (j + 1 < n && src[j + 1] == '>') { selfClosing = true; after = j + 2; return true; }
                    j++;
                    continue;
                }
                int start = j;
                while (j < n && !char.IsWhiteSpace(src[j]) && src[j] != '=' && src[j] != '>' && !(src[j] == '/' && j + 1 < n && src[j + 1] == '>')) j++;
                string name = src.Substring(start, j - start).ToLowerInvariant();
                if (name.Length == 0) { j++; continue; }
                int k = j;
                while (k < n && char.IsWhiteSpace(src[k])) k++;
                string value = "";
                if (k < n && src[k] == '=')
                {
                    k++;
                    while (k < n && char.IsWhiteSpace(src[k])) k++;
                    j = k;
                    value = ReadValue(src, ref j);
                }
                if (name == "style") el.style.SetCssText(value);
                el.SetAttributeInternal(name, value);
            }
        }

        static string ReadValue(string src, ref int j)
        {
            int n = src.Length;
            if (j < n && (src[j] == '"' || src[j] == '\''))
            {
                char q = src[j];
                int end = src.IndexOf(q, j + 1);
                if (end < 0) end = n;
                string v = src.Substring(j + 1, end - j - 1);
                j = Math.Min(n, end + 1);
                return WebUtility.HtmlDecode(v);
            }
            int start = j;
            while (j < n && !char.IsWhiteSpace(src[j]) && src[j] != '>' && !(src[j] == '/' && j + 1 < n && src[j + 1] == '>')) j++;
            return WebUtility.HtmlDecode(src.Substring(start, j - start));
        }

        internal static string SerializeChildren(Element e)
        {
            var sb = new StringBuilder();
            foreach (Element c in e.childNodes) Serialize(c, sb);
            return sb.ToString();
        }

        static void Serialize(Element e, StringBuilder sb)
        {
            if (e.IsText)
            {
                bool raw = e.parentNode != null && RawTextTags.Contains(e.parentNode.tagName);
                sb.Append(raw ? e.text : EncodeText(e.text));
                return;
            }
            sb.Append('<').Append(e.tagName);
            if (e.tagValue != null) sb.Append('=').Append(e.tagValue);
            foreach (KeyValuePair<string, string> a in e.AttributeList())
                sb.Append(' ').Append(a.Key).Append("=\"").Append(EncodeAttribute(a.Value)).Append('"');
            if (VoidTags.Contains(e.tagName)) { sb.Append(" />"); return; }
            sb.Append('>');
            if (e.rawInner != null) sb.Append(e.rawInner);
            else foreach (Element c in e.childNodes) Serialize(c, sb);
            sb.Append("</").Append(e.tagName).Append('>');
        }

        internal static string EncodeText(string s)
        {
            return s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\u00a0", "&nbsp;");
        }

        static string EncodeAttribute(string s) { return s.Replace("&", "&amp;").Replace("\"", "&quot;"); }
    }
}
