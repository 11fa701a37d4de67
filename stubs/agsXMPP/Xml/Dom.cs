// Stand-in for the XMPP client library's XML tree (agsXMPP.Xml.Dom), written from how the project's callers use it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace agsXMPP.Xml.Dom
{
    public abstract class Node
    {
        internal Element Parent;
        public virtual string Namespace { get { return null; } set { } }
        internal abstract void Write(StringBuilder sb, string parentNs);
    }

    internal class TextNode : Node
    {
        internal string Text;
        internal TextNode(string text) { Text = text; }
        internal override void Write(StringBuilder sb, string parentNs) { Element.Escape(sb, Text, false); }
    }

    public class NodeList : IEnumerable
    {
        internal readonly List<Node> Items;
        internal NodeList(List<Node> items) { Items = items; }
        public IEnumerator GetEnumerator() { return Items.GetEnumerator(); }
    }

    public class ElementList : IEnumerable
    {
        internal readonly List<Element> Items = new List<Element>();
        public IEnumerator GetEnumerator() { return Items.GetEnumerator(); }
    }

    /// <summary>An XML element: tag, namespace (inherited from the parent when none is set), attributes, children.</summary>
    public class Element : Node
    {
        private string tag, ns;
        private readonly List<KeyValuePair<string, string>> attrs = new List<KeyValuePair<string, string>>();
        internal readonly List<Node> Nodes = new List<Node>();

        public Element() { }

        public Element(string tag, string text, string ns)
        {
            this.tag = tag;
            this.ns = ns;
            if (!string.IsNullOrEmpty(text)) Value = text;
        }

        public string TagName { get { return tag; } set { tag = value; } }

        public override string Namespace
        {
            get { return ns ?? (Parent == null ? null : Parent.Namespace); }
            set { ns = value; }
        }

        /// <summary>The element's text.</summary>
        public string Value
        {
            get
            {
                StringBuilder sb = null;
                foreach (Node n in Nodes)
                    if (n is TextNode) (sb ?? (sb = new StringBuilder())).Append(((TextNode)n).Text);
                return sb == null ? null : sb.ToString();
            }
            set
            {
                Nodes.RemoveAll(n => n is TextNode);
                if (value != null) Add(new TextNode(value));
            }
        }

        public string GetAttribute(string name)
        {
            if (name == "xmlns") return Namespace;
            foreach (var a in attrs) if (a.Key == name) return a.Value;
            return null;
        }

        internal void SetAttribute(string name, string value)
        {
            int i = attrs.FindIndex(a => a.Key == name);
            if (i >= 0) attrs.RemoveAt(i);
            if (value != null) attrs.Insert(i < 0 ? attrs.Count : i, new KeyValuePair<string, string>(name, value));
        }

        public bool HasChildElements { get { return Nodes.Exists(n => n is Element); } }
        public NodeList ChildNodes { get { return new NodeList(Nodes); } }

        public void AddChild(Element e) { Add(e); }

        internal void Add(Node n)
        {
            if (n.Parent != null) n.Parent.Nodes.Remove(n);
            n.Parent = this;
            Nodes.Add(n);
        }

        internal void Remove(Node n) { if (Nodes.Remove(n)) n.Parent = null; }

        internal void Replace<T>(T value) where T : Element
        {
            foreach (T old in Select<T>()) Remove(old);
            if (value != null) Add(value);
        }

        internal IEnumerable<Element> Children()
        {
            foreach (Node n in Nodes) { var e = n as Element; if (e != null) yield return e; }
        }

        internal T[] Select<T>() where T : Element
        {
            var l = new List<T>();
            foreach (Element e in Children()) if (e is T) l.Add((T)e);
            return l.ToArray();
        }

        public Element SelectSingleElement(string tagName)
        {
            foreach (Element e in Children()) if (e.tag == tagName) return e;
            return null;
        }

        public Element SelectSingleElement(Type type)
        {
            foreach (Element e in Children()) if (type.IsInstanceOfType(e)) return e;
            return null;
        }

        public ElementList SelectElements(string tagName)
        {
            var l = new ElementList();
            foreach (Element e in Children()) if (e.tag == tagName) l.Items.Add(e);
            return l;
        }

        public bool HasTag(string tagName) { return SelectSingleElement(tagName) != null; }
        public bool HasTag(Type type) { return SelectSingleElement(type) != null; }

        public string GetTag(string tagName)
        {
            Element e = SelectSingleElement(tagName);
            return e == null ? null : e.Value;
        }

        public void SetTag(string tagName, string text)
        {
            Element e = SelectSingleElement(tagName);
            if (e == null) Add(e = new Element(tagName, null, null));
            e.Value = text;
        }

        public int GetTagInt(string tagName)
        {
            int v;
            return int.TryParse(GetTag(tagName), out v) ? v : 0;
        }

        /// <summary>The children as XML, each child declaring its namespace where it differs from this element's.</summary>
        public string InnerXml
        {
            get
            {
                var sb = new StringBuilder();
                string myNs = Namespace;
                foreach (Node n in Nodes) n.Write(sb, myNs);
                return sb.ToString();
            }
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            Write(sb, null);
            return sb.ToString();
        }

        internal override void Write(StringBuilder sb, string parentNs)
        {
            sb.Append('<').Append(tag);
            string myNs = Namespace;
            if (myNs != null && myNs != parentNs) { sb.Append(" xmlns=\""); Escape(sb, myNs, true); sb.Append('"'); }
            foreach (var a in attrs) { sb.Append(' ').Append(a.Key).Append("=\""); Escape(sb, a.Value, true); sb.Append('"'); }
            if (Nodes.Count == 0) { sb.Append("/>"); return; }
            sb.Append('>');
            foreach (Node n in Nodes) n.Write(sb, myNs);
            sb.Append("</").Append(tag).Append('>');
        }

        internal static void Escape(StringBuilder sb, string s, bool attr)
        {
            foreach (char c in s)
            {
                switch (c)
                {
                    case '&': sb.Append("&amp;"); break;
                    case '<': sb.Append("&lt;"); break;
                    case '>': sb.Append("&gt;"); break;
                    case '"': if (attr) sb.Append("&quot;"); else sb.Append(c); break;
                    default: sb.Append(c); break;
                }
            }
        }
    }
}
