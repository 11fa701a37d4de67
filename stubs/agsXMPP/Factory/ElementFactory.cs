// Stand-in for the XMPP client library's element factory and XML reader, written from how the project's callers use it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using agsXMPP.Xml.Dom;

namespace agsXMPP.Factory
{
    /// <summary>Maps (tag, namespace) to the class that parsed XML is built as.</summary>
    public static class ElementFactory
    {
        private static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        static ElementFactory()
        {
            const string client = "jabber:client", muc = "http://jabber.org/protocol/muc#user", bm = "storage:bookmarks",
                disco = "http://jabber.org/protocol/disco#items", roster = "jabber:iq:roster", vc = "vcard-temp";
            AddElementType("message", client, typeof(protocol.client.Message));
            AddElementType("presence", client, typeof(protocol.client.Presence));
            AddElementType("iq", client, typeof(protocol.client.IQ));
            AddElementType("vCard", vc, typeof(protocol.iq.vcard.Vcard));
            AddElementType("ORG", vc, typeof(protocol.iq.vcard.Organization));
            AddElementType("TEL", vc, typeof(protocol.iq.vcard.Telephone));
            AddElementType("ADR", vc, typeof(protocol.iq.vcard.Address));
            AddElementType("delay", "urn:xmpp:delay", typeof(protocol.x.Delay));
            AddElementType("x", "jabber:x:event", typeof(protocol.x.Event));
            AddElementType("x", "jabber:x:conference", typeof(protocol.x.Conference));
            AddElementType("x", muc, typeof(protocol.x.muc.User));
            AddElementType("invite", muc, typeof(protocol.x.muc.Invite));
            AddElementType("decline", muc, typeof(protocol.x.muc.Decline));
            AddElementType("storage", bm, typeof(protocol.extensions.bookmarks.Storage));
            AddElementType("conference", bm, typeof(protocol.extensions.bookmarks.Conference));
            AddElementType("query", "jabber:iq:private", typeof(protocol.iq.@private.Private));
            AddElementType("query", disco, typeof(protocol.iq.disco.DiscoItems));
            AddElementType("item", disco, typeof(protocol.iq.disco.DiscoItem));
            AddElementType("si", "http://jabber.org/protocol/si", typeof(protocol.extensions.si.SI));
            AddElementType("file", "http://jabber.org/protocol/si/profile/file-transfer", typeof(protocol.extensions.filetransfer.File));
            AddElementType("item", roster, typeof(protocol.iq.roster.RosterItem));
            AddElementType("group", roster, typeof(protocol.Base.Group));
        }

        public static void AddElementType(string tag, string ns, Type t)
        {
            lock (types) types[tag + " " + ns] = t;
        }

        internal static Element GetElement(string tag, string ns)
        {
            Type t;
            lock (types) types.TryGetValue(tag + " " + ns, out t);
            Element e = t == null ? new Element() : (Element)Activator.CreateInstance(t, true);
            e.TagName = tag;
            e.Namespace = ns;
            return e;
        }
    }

    /// <summary>Builds Elements from an XmlReader: a stream of stanzas or a fragment.</summary>
    internal static class ElementReader
    {
        internal static XmlReader Create(Stream s)
        {
            return XmlReader.Create(s, new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Fragment, DtdProcessing = DtdProcessing.Prohibit });
        }

        /// <summary>Reads the element the reader stands on, with all its children, up to its end tag.</summary>
        internal static Element Read(XmlReader r)
        {
            Element e = ElementFactory.GetElement(r.LocalName, r.NamespaceURI);
            bool empty = r.IsEmptyElement;
            if (r.MoveToFirstAttribute())
            {
                do { if (r.Name != "xmlns" && r.Prefix != "xmlns") e.SetAttribute(r.Name, r.Value); } while (r.MoveToNextAttribute());
                r.MoveToElement();
            }
            if (empty) return e;
            while (r.Read())
            {
                switch (r.NodeType)
                {
                    case XmlNodeType.Element: e.AddChild(Read(r)); break;
                    case XmlNodeType.Text:
                    case XmlNodeType.CDATA:
                    case XmlNodeType.SignificantWhitespace: e.Add(new TextNode(r.Value)); break;
                    case XmlNodeType.EndElement: return e;
                }
            }
            throw new EndOfStreamException();
        }
    }
}
