// Stand-in for PowerUI (HTML UI for Unity): the document, an html root element holding a body; setting innerHTML
// parses the markup into the body. Nothing is rendered.
using System.Text;
using PowerUI.Css;

namespace PowerUI
{
    public class Document
    {
        StyleSheet sheet;
        string sheetText;
        int sheetGeneration = -1;

        internal Document()
        {
            html = new Element("html", 0) { ownerDoc = this };
            body = new Element("body", 0);
            html.AddChildInternal(body);
            html.rawInner = null;
        }

        /// <summary>The root element.</summary>
        public Element html { get; }

        public Element body { get; }

        /// <summary>The body's markup: exactly the string last set while nothing in the body has changed since,
        /// else the body serialized.</summary>
        public string innerHTML
        {
            get { return body.innerHTML; }
            set { body.innerHTML = value; }
        }

        public Element getElementById(string id) { return html.getElementById(id); }

        /// <summary>The rules of all &lt;style&gt; blocks in the document, re-read after the tree changes.</summary>
        internal StyleSheet Sheet()
        {
            if (sheet != null && sheetGeneration == Element.structureGeneration) return sheet;
            sheetGeneration = Element.structureGeneration;
            var css = new StringBuilder();
            CollectCss(html, css);
            string text = css.ToString();
            if (sheet == null || text != sheetText) { sheet = new StyleSheet(text); sheetText = text; }
            return sheet;
        }

        static void CollectCss(Element e, StringBuilder css)
        {
            if (e.tagName == "style") { css.Append(e.textContent).Append('\n'); return; }
            foreach (Element c in e.childNodes) if (!c.IsText) CollectCss(c, css);
        }
    }
}
