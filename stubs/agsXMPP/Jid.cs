// Stand-in for the XMPP client library's agsXMPP namespace, written from how the project's callers use it.
using agsXMPP.Xml.Dom;

namespace agsXMPP
{
    public delegate void ObjectHandler(object sender);
    public delegate void XmlHandler(object sender, string xml);
    public delegate void ErrorHandler(object sender, System.Exception ex);
    public delegate void XmppElementHandler(object sender, Element e);
    public delegate void IqCB(object sender, protocol.client.IQ iq, object data);

    public enum XmppConnectionState { Disconnected, Connecting, Connected }

    /// <summary>user@server/resource</summary>
    public class Jid
    {
        private readonly string user, server, resource;

        public Jid(string jid)
        {
            int slash = jid.IndexOf('/');
            string bare = slash < 0 ? jid : jid.Substring(0, slash);
            if (slash >= 0) resource = jid.Substring(slash + 1);
            int at = bare.IndexOf('@');
            if (at >= 0) user = bare.Substring(0, at);
            server = bare.Substring(at + 1);
        }

        public string User { get { return user; } }
        public string Server { get { return server; } }
        public string Resource { get { return resource; } }
        public string Bare { get { return user == null ? server : user + "@" + server; } }

        public override string ToString() { return resource == null ? Bare : Bare + "/" + resource; }

        public static implicit operator Jid(string s) { return s == null ? null : new Jid(s); }
        public static implicit operator string(Jid j) { return j == null ? null : j.ToString(); }
    }
}
