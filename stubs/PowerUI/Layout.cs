// Stand-in for PowerUI (HTML UI for Unity): in place of layout and rendering, the text a document would show and
// the handlers its elements name. Handlers such as onmousedown="dalvevikUIBuilder.UIHandler" are static methods
// "Class.Method" found by reflection in the loaded assemblies.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace PowerUI
{
    internal static class Layout
    {
        /// <summary>
        /// Each line counts a fixed 20 pixels here, whatever its font or CSS line-height; PowerUI
        /// lays text out with its fonts and styles.
        /// </summary>
        internal const int LineHeight = 20;

        static readonly HashSet<string> NotShown = new HashSet<string> { "style", "script", "head", "title", "meta", "link" };

        internal static bool Hidden(Element e)
        {
            return string.Equals(e.style.display.Trim(), "none", StringComparison.OrdinalIgnoreCase);
        }

        static bool Shown(Element c) { return !c.IsText && !NotShown.Contains(c.tagName) && !Hidden(c); }

        static bool IsInline(Element e) { return Html.InlineTags.Contains(e.tagName) || e.tagName == "input"; }

        /// <summary>The text lines inside e, its own display aside; hidden descendants are left out.</summary>
        internal static List<string> LinesOf(Element e)
        {
            var lines = new List<string>();
            if (e.IsText) { AddLine(new StringBuilder(e.text), lines); return lines; }
            var cur = new StringBuilder();
            Flow(e, cur, lines, false);
            AddLine(cur, lines);
            return lines;
        }

        /// <summary>The text of e itself and its inline content, leaving out nested blocks.</summary>
        internal static string OwnText(Element e)
        {
            var cur = new StringBuilder();
            Flow(e, cur, null, true);
            return Collapse(cur.ToString());
        }

        static void Flow(Element e, StringBuilder cur, List<string> lines, bool ownOnly)
        {
            foreach (Element c in e.childNodes)
            {
                if (c.IsText) { cur.Append(c.text); continue; }
                if (!Shown(c)) continue;
                if (c.tagName == "br")
                {
                    if (ownOnly) cur.Append(' ');
                    else AddLine(cur, lines);
                    continue;
                }
                if (c.tagName == "input")
                {
                    string type = (c["type"] ?? "").ToLowerInvariant();
                    if (type == "button" || type == "submit" || type == "reset") cur.Append(' ').Append(c["value"]).Append(' ');
                    continue;
                }
                if (IsInline(c)) { Flow(c, cur, lines, ownOnly); continue; }
                if (ownOnly) { cur.Append(' '); continue; }
                AddLine(cur, lines);
                Flow(c, cur, lines, false);
                AddLine(cur, lines);
            }
        }

        static void AddLine(StringBuilder cur, List<string> lines)
        {
            string s = Collapse(cur.ToString());
            cur.Clear();
            if (s.Length > 0 && lines != null) lines.Add(s);
        }

        /// <summary>Collapses runs of whitespace (no-break spaces included) to one space and trims.</summary>
        internal static string Collapse(string s)
        {
            var sb = new StringBuilder(s.Length);
            bool space = false;
            foreach (char ch in s)
            {
                if (char.IsWhiteSpace(ch)) { space = sb.Length > 0; continue; }
                if (space) sb.Append(' ');
                space = false;
                sb.Append(ch);
            }
            return sb.ToString();
        }

        /// <summary>The shown elements under root (root included), in document order.</summary>
        internal static List<Element> VisibleElements(Element root)
        {
            var list = new List<Element>();
            if (Shown(root)) AddVisible(root, list);
            return list;
        }

        static void AddVisible(Element e, List<Element> list)
        {
            list.Add(e);
            foreach (Element c in e.childNodes) if (Shown(c)) AddVisible(c, list);
        }
    }

    internal static class Events
    {
        const BindingFlags AnyStatic = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;

        static bool Has(Element e, string attribute) { return !string.IsNullOrWhiteSpace(e[attribute]); }

        internal static bool HasMouseHandler(Element e) { return Has(e, "onmousedown") || Has(e, "onmouseup") || Has(e, "onclick"); }

        /// <summary>Whether a click on e runs something: a mouse handler, a form's onsubmit, or a submit button.</summary>
        internal static bool HandlesClick(Element e)
        {
            return HasMouseHandler(e)
                || (e.tagName == "form" && Has(e, "onsubmit")) || (IsSubmitter(e) && FormOf(e) != null);
        }

        internal static bool TakesFocus(Element e)
        {
            if (e.tagName == "textarea" || e.tagName == "select") return true;
            if (e.tagName != "input") return false;
            string type = (e["type"] ?? "text").ToLowerInvariant();
            return type != "button" && type != "submit" && type != "reset" && type != "image" && type != "hidden";
        }

        static bool IsSubmitter(Element e)
        {
            string type = (e["type"] ?? "").ToLowerInvariant();
            if (e.tagName == "input") return type == "submit" || type == "image";
            return e.tagName == "button" && (type == "" || type == "submit");
        }

        static Element FormOf(Element e)
        {
            for (Element p = e.parentNode; p != null; p = p.parentNode) if (p.tagName == "form") return p;
            return null;
        }

        /// <summary>The form a click on e submits: e itself if it is a form, or the form around a submit button.</summary>
        internal static Element FormSubmittedBy(Element e)
        {
            if (e.tagName == "form") return e;
            return IsSubmitter(e) ? FormOf(e) : null;
        }

        /// <summary>Calls each "Class.Method" named in the attribute with the event; a handler's exception is logged.</summary>
        internal static void Run(Element e, string attribute, object arg)
        {
            string spec = e[attribute];
            if (string.IsNullOrWhiteSpace(spec)) return;
            foreach (string part in spec.Split(';'))
            {
                string name = part.Trim();
                if (name.StartsWith("return ", StringComparison.Ordinal)) name = name.Substring(7).Trim();
                int paren = name.IndexOf('(');
                if (paren >= 0) name = name.Substring(0, paren).Trim();
                if (name.Length > 0) Invoke(name, attribute, arg);
            }
        }

        static void Invoke(string name, string attribute, object arg)
        {
            int dot = name.LastIndexOf('.');
            Type type = dot > 0 ? Engine.FindType(name.Substring(0, dot)) : null;
            if (type == null)
            {
                Debug.LogError("PowerUI: no class for " + attribute + "=\"" + name + "\"");
                return;
            }
            string methodName = name.Substring(dot + 1);
            MethodInfo[] candidates = type.GetMethods(AnyStatic).Where(m => m.Name == methodName).ToArray();
            MethodInfo method = candidates.FirstOrDefault(m => m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsInstanceOfType(arg))
                ?? candidates.FirstOrDefault(m => m.GetParameters().Length == 0);
            if (method == null)
            {
                Debug.LogError("PowerUI: no static method " + name + "(" + arg.GetType().Name + ") for " + attribute);
                return;
            }
            try
            {
                method.Invoke(null, method.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException ex)
            {
                Debug.LogException(ex.InnerException ?? ex);
            }
        }
    }
}
