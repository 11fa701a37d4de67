// Stand-in for the XMPP client library's stanzas (agsXMPP.protocol.client), written from how the project's callers use it.
using System;
using System.Threading;
using agsXMPP.Xml.Dom;

namespace agsXMPP.protocol.client
{
    public delegate void MessageHandler(object sender, Message msg);
    public delegate void PresenceHandler(object sender, Presence pres);
    public delegate void IqHandler(object sender, IQ iq);

    /// <summary>normal (-1) is a message without a type attribute.</summary>
    public enum MessageType { normal = -1, error, chat, groupchat, headline }
    public enum PresenceType { available = -1, subscribe, subscribed, unsubscribe, unsubscribed, unavailable, probe, error }
    public enum ShowType { NONE = -1, away, dnd, xa }
    public enum IqType { get, set, result, error }

    internal static class Stanza
    {
        internal const string Ns = "jabber:client";

        internal static T Parse<T>(string s, T none) where T : struct
        {
            T v;
            return s != null && Enum.TryParse(s, false, out v) ? v : none;
        }
    }

    public class Message : Element
    {
        public Message() { TagName = "message"; Namespace = Stanza.Ns; }

        public MessageType Type
        {
            get { return Stanza.Parse(GetAttribute("type"), MessageType.normal); }
            set { SetAttribute("type", value == MessageType.normal ? null : value.ToString()); }
        }
        public Jid To { get { return GetAttribute("to"); } set { SetAttribute("to", value); } }
        public Jid From { get { return GetAttribute("from"); } set { SetAttribute("from", value); } }
        public string Id { get { return GetAttribute("id"); } set { SetAttribute("id", value); } }
        public string Body { get { return GetTag("body"); } set { SetTag("body", value); } }

        public x.Delay XDelay
        {
            get { return SelectSingleElement(typeof(x.Delay)) as x.Delay; }
            set { Replace(value); }
        }

        public x.Event XEvent { get { return SelectSingleElement(typeof(x.Event)) as x.Event; } }
    }

    public class Presence : Element
    {
        public Presence() { TagName = "presence"; Namespace = Stanza.Ns; }

        public Jid From { get { return GetAttribute("from"); } }
        public PresenceType Type { get { return Stanza.Parse(GetAttribute("type"), PresenceType.available); } }
        public ShowType Show { get { return Stanza.Parse(GetTag("show"), ShowType.NONE); } }
    }

    public class IQ : Element
    {
        private static int lastId;

        public IQ() { TagName = "iq"; Namespace = Stanza.Ns; }
        public IQ(IqType type) : this() { Type = type; }

        public IqType Type
        {
            get { return Stanza.Parse(GetAttribute("type"), IqType.get); }
            set { SetAttribute("type", value.ToString()); }
        }
        public Jid To { get { return GetAttribute("to"); } set { SetAttribute("to", value); } }
        public Jid From { get { return GetAttribute("from"); } set { SetAttribute("from", value); } }

        public void GenerateId() { SetAttribute("id", "q" + Interlocked.Increment(ref lastId)); }

        /// <summary>The IQ's payload: its first child element other than error.</summary>
        public Element Query
        {
            get { foreach (Element e in Children()) if (e.TagName != "error") return e; return null; }
            set { Element q = Query; if (q != null) Remove(q); if (value != null) AddChild(value); }
        }

        public iq.vcard.Vcard Vcard { get { return SelectSingleElement(typeof(iq.vcard.Vcard)) as iq.vcard.Vcard; } }
    }
}
