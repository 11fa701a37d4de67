// Stand-in for the XMPP client library's answers to a stream-initiation file offer (XEP-0095/0096) and to
// in-band bytestream requests (XEP-0047), written from how frmFileTransfer uses them.
using agsXMPP.Xml.Dom;
using agsXMPP.protocol.client;

namespace agsXMPP.protocol.extensions.featureneg
{
    /// <summary>http://jabber.org/protocol/feature-neg holding a submitted jabber:x:data form with one field.</summary>
    public class FeatureNeg : Element
    {
        public FeatureNeg(string var, string value)
        {
            TagName = "feature";
            Namespace = "http://jabber.org/protocol/feature-neg";
            var x = new Element("x", null, "jabber:x:data");
            x.SetAttribute("type", "submit");
            var f = new Element("field", null, null);
            f.SetAttribute("var", var);
            f.SetTag("value", value);
            x.AddChild(f);
            AddChild(x);
        }
    }
}

namespace agsXMPP.protocol.client
{
    /// <summary>The answer to a received IQ: same id, addressed to its sender.</summary>
    public class ReplyIq : IQ
    {
        public ReplyIq(IQ request, IqType type) : base(type)
        {
            SetAttribute("id", request.GetAttribute("id"));
            To = request.From;
        }

        /// <summary>Adds an error of the given type with a stanza error condition.</summary>
        public void SetError(string type, string condition)
        {
            var e = new Element("error", null, null);
            e.SetAttribute("type", type);
            e.AddChild(new Element(condition, null, "urn:ietf:params:xml:ns:xmpp-stanzas"));
            AddChild(e);
        }
    }
}
