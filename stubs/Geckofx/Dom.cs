// Stand-in for GeckoFX's DOM types: a page is never parsed, so each document is an empty HTML document
// (HTML > HEAD, BODY) that the callers can walk, change and query by id or by the XPath forms they build.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Gecko
{
    public enum NodeType
    {
        Element = 1,
        Attribute = 2,
        Document = 9,
    }

    public class GeckoNode
    {
        internal readonly List<GeckoNode> children = new List<GeckoNode>();

        internal GeckoNode(string name, NodeType type)
        {
            NodeName = name;
            NodeType = type;
        }

        public string NodeName { get; }
        public NodeType NodeType { get; }
        public GeckoNode ParentNode { get; private set; }
        public GeckoNodeCollection ChildNodes => new GeckoNodeCollection(children);
        /// <summary>
        /// No text nodes are ever created in this stub, so this is always empty, whereas GeckoFX
        /// gives the text of the loaded page.
        /// </summary>
        public string TextContent => string.Concat(children.Select(c => c.TextContent));

        public GeckoNode PreviousSibling
        {
            get
            {
                int i = ParentNode == null ? 0 : ParentNode.children.IndexOf(this);
                return i > 0 ? ParentNode.children[i - 1] : null;
            }
        }

        internal T Append<T>(T child) where T : GeckoNode
        {
            child.ParentNode = this;
            children.Add(child);
            return child;
        }

        internal IEnumerable<GeckoNode> Descendants() => children.SelectMany(c => new[] { c }.Concat(c.Descendants()));
    }

    public class GeckoNodeCollection
    {
        private readonly List<GeckoNode> nodes;

        internal GeckoNodeCollection(List<GeckoNode> nodes) => this.nodes = nodes;

        public uint Length => (uint)nodes.Count;
        public GeckoNode this[uint index] => nodes[(int)index];
    }

    public class GeckoAttribute : GeckoNode
    {
        internal GeckoAttribute(string name, GeckoDocument owner) : base(name, NodeType.Attribute) => OwnerDocument = owner;

        public GeckoDocument OwnerDocument { get; }
    }

    public class GeckoElement : GeckoNode
    {
        internal readonly Dictionary<string, string> attributes = new Dictionary<string, string>();

        internal GeckoElement(string tag) : base(tag.ToUpperInvariant(), NodeType.Element) { }

        public GeckoHtmlElement ParentElement => ParentNode as GeckoHtmlElement;

        public string GetAttribute(string name) => attributes.TryGetValue(name, out string value) ? value : null;

        public void SetAttribute(string name, string value) => attributes[name] = value;
    }

    public class GeckoHtmlElement : GeckoElement
    {
        internal GeckoHtmlElement(string tag) : base(tag) { }

        public string Id => GetAttribute("id") ?? "";

        /// <summary>页面不排版，高度为 0</summary>
        public int OffsetHeight => 0;

        public string OuterHtml
        {
            get
            {
                string tag = NodeName.ToLowerInvariant();
                string attrs = string.Concat(attributes.Select(a => $" {a.Key}=\"{a.Value.Replace("&", "&amp;").Replace("\"", "&quot;")}\""));
                // Serializes only attributes and element children, whereas GeckoFX returns the
                // page's real markup including text.
                return $"<{tag}{attrs}>{string.Concat(children.OfType<GeckoHtmlElement>().Select(c => c.OuterHtml))}</{tag}>";
            }
        }
    }

    public class GeckoDocument : GeckoNode
    {
        // 可选的 //*[@id="…"] 起点，后跟若干 /NAME[n] 步
        private static readonly Regex SmallXpath = new Regex("^(?://\\*\\[@id=\"([^\"]*)\"\\])?((?:/[^/\\[@]+\\[\\d+\\])*)$");

        internal GeckoDocument() : base("#document", NodeType.Document)
        {
            GeckoHtmlElement html = Append(new GeckoHtmlElement("html"));
            html.Append(new GeckoHtmlElement("head"));
            Body = html.Append(new GeckoHtmlElement("body"));
        }

        public GeckoHtmlElement Body { get; }

        public GeckoHtmlElement GetElementById(string id) => Descendants().OfType<GeckoHtmlElement>().FirstOrDefault(e => e.GetAttribute("id") == id);

        public XPathResult EvaluateXPath(string xpath)
        {
            Match m = SmallXpath.Match(xpath);
            GeckoNode node = !m.Success ? null : m.Groups[1].Success ? GetElementById(m.Groups[1].Value) : this;
            foreach (Match step in Regex.Matches(m.Groups[2].Value, "/([^/\\[]+)\\[(\\d+)\\]"))
            {
                node = node?.children.Where(c => c.NodeName == step.Groups[1].Value).ElementAtOrDefault(int.Parse(step.Groups[2].Value) - 1);
            }
            return new XPathResult(node == null ? new GeckoNode[0] : new[] { node });
        }
    }

    public class XPathResult
    {
        private readonly GeckoNode[] nodes;

        internal XPathResult(GeckoNode[] nodes) => this.nodes = nodes;

        public IEnumerable<GeckoNode> GetNodes() => nodes;
    }

    public class DomEventTarget
    {
        private readonly GeckoNode node;

        internal DomEventTarget(GeckoNode node) => this.node = node;

        public GeckoElement CastToGeckoElement() => node as GeckoElement;
    }

    public class DomEventArgs : System.EventArgs
    {
        internal DomEventArgs(GeckoNode target, GeckoNode currentTarget)
        {
            Target = new DomEventTarget(target);
            CurrentTarget = new DomEventTarget(currentTarget);
        }

        public DomEventTarget Target { get; }
        public DomEventTarget CurrentTarget { get; }

        /// <summary>页面没有默认动作可阻止</summary>
        public void PreventDefault() { }
    }

    public class DomMouseEventArgs : DomEventArgs
    {
        internal DomMouseEventArgs(GeckoNode target, GeckoNode currentTarget) : base(target, currentTarget) { }
    }
}
