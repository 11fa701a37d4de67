// Stand-in for the XMPP client library's extension classes, written from how the project's callers use it.
using System;
using System.Globalization;
using agsXMPP.Xml.Dom;
using agsXMPP.protocol.client;

namespace agsXMPP.protocol.iq.vcard
{
    /// <summary>vcard-temp</summary>
    public class Vcard : Element
    {
        public Vcard() { TagName = "vCard"; Namespace = "vcard-temp"; }
        public string Fullname { get { return GetTag("FN"); } }
        public Organization Organization { get { return SelectSingleElement(typeof(Organization)) as Organization; } }
        public Telephone[] GetTelephones() { return Select<Telephone>(); }
        public Address Address { get { return SelectSingleElement(typeof(Address)) as Address; } }
    }

    /// <summary>TEL: NUMBER plus type markers (WORK, HOME, VOICE, CELL...).</summary>
    public class Telephone : Element
    {
        public Telephone() { TagName = "TEL"; Namespace = "vcard-temp"; }
        public string Number { get { return GetTag("NUMBER"); } }
        public bool Cell { get { return HasTag("CELL"); } }
    }

    public class Address : Element
    {
        public Address() { TagName = "ADR"; Namespace = "vcard-temp"; }
        public string Street { get { return GetTag("STREET"); } }
        public string Locality { get { return GetTag("LOCALITY"); } }
        public string Region { get { return GetTag("REGION"); } }
        public string PostalCode { get { return GetTag("PCODE"); } }
        public string Country { get { return GetTag("CTRY"); } }
    }

    public class Organization : Element
    {
        public Organization() { TagName = "ORG"; Namespace = "vcard-temp"; }
        public string Name { get { return GetTag("ORGNAME"); } }
        public string Unit { get { return GetTag("ORGUNIT"); } }
    }

    public class VcardIq : IQ
    {
        public VcardIq(IqType type, Jid to) : base(type) { To = to; AddChild(new Vcard()); }
    }
}

namespace agsXMPP.protocol.x
{
    /// <summary>XEP-0203 delayed delivery.</summary>
    public class Delay : Element
    {
        public Delay() { TagName = "delay"; Namespace = "urn:xmpp:delay"; }
        public DateTime Stamp
        {
            get
            {
                string s = GetAttribute("stamp");
                return s == null ? default(DateTime) : DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
            }
            set { SetAttribute("stamp", value.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture)); }
        }
    }

    /// <summary>jabber:x:event</summary>
    public class Event : Element
    {
        public Event() { TagName = "x"; Namespace = "jabber:x:event"; }
    }

    /// <summary>jabber:x:conference invitation.</summary>
    public class Conference : Element
    {
        public Conference() { TagName = "x"; Namespace = "jabber:x:conference"; }
        public Jid Chatroom { get { return GetAttribute("jid"); } }
    }
}

namespace agsXMPP.protocol.x.muc
{
    /// <summary>http://jabber.org/protocol/muc#user</summary>
    public partial class User : Element
    {
        public User() { TagName = "x"; Namespace = "http://jabber.org/protocol/muc#user"; }
        public Invite Invite { get { return SelectSingleElement(typeof(Invite)) as Invite; } set { Replace(value); } }
        public Decline Decline { get { return SelectSingleElement(typeof(Decline)) as Decline; } set { Replace(value); } }
    }

    public class Invite : Element
    {
        public Invite() { TagName = "invite"; Namespace = "http://jabber.org/protocol/muc#user"; }
        public Jid From { get { return GetAttribute("from"); } }
        public string Reason { get { return GetTag("reason"); } }
    }

    public class Decline : Element
    {
        public Decline() { TagName = "decline"; Namespace = "http://jabber.org/protocol/muc#user"; }
        public Jid From { get { return GetAttribute("from"); } }
    }

    public partial class MucManager
    {
        private readonly XmppClientConnection conn;
        public MucManager(XmppClientConnection con) { conn = con; }

        /// <summary>Declines an invitation: a message to the room whose muc#user decline is addressed to the inviter.</summary>
        public void Decline(Jid to, Jid room, string reason)
        {
            var d = new agsXMPP.protocol.x.muc.Decline();
            d.SetAttribute("to", to);
            if (reason != null) d.SetTag("reason", reason);
            var u = new User();
            u.AddChild(d);
            var m = new Message();
            m.To = room;
            m.AddChild(u);
            conn.Send(m);
        }
    }
}

namespace agsXMPP.protocol.extensions.bookmarks
{
    /// <summary>storage:bookmarks</summary>
    public class Storage : Element
    {
        public Storage() { TagName = "storage"; Namespace = "storage:bookmarks"; }
        public Conference[] GetConferences() { return Select<Conference>(); }
    }

    public partial class Conference : Element
    {
        public Conference() { TagName = "conference"; Namespace = "storage:bookmarks"; }
        public Jid Jid { get { return GetAttribute("jid"); } }
        public string Name { get { return GetAttribute("name"); } }
        public string Nickname { get { return GetTag("nick"); } }
        public bool AutoJoin { get { string a = GetAttribute("autojoin"); return a == "true" || a == "1"; } }
    }

    public partial class BookmarkManager
    {
        private readonly XmppClientConnection conn;
        public BookmarkManager(XmppClientConnection con) { conn = con; }

        /// <summary>Private XML storage get of storage:bookmarks.</summary>
        public void RequestBookmarks(IqCB cb)
        {
            var p = new iq.@private.Private();
            p.AddChild(new Storage());
            var q = new IQ(IqType.get);
            q.Query = p;
            conn.IqGrabber.SendIq(q, cb);
        }
    }
}

namespace agsXMPP.protocol.iq.@private
{
    /// <summary>jabber:iq:private query.</summary>
    public class Private : Element
    {
        public Private() { TagName = "query"; Namespace = "jabber:iq:private"; }
    }
}

namespace agsXMPP.protocol.iq.disco
{
    public class DiscoItemsIq : IQ
    {
        public DiscoItemsIq(IqType type) : base(type) { Query = new DiscoItems(); }
    }

    /// <summary>http://jabber.org/protocol/disco#items query.</summary>
    public class DiscoItems : Element
    {
        public DiscoItems() { TagName = "query"; Namespace = "http://jabber.org/protocol/disco#items"; }
        public DiscoItem[] GetDiscoItems() { return Select<DiscoItem>(); }
    }

    public class DiscoItem : Element
    {
        public DiscoItem() { TagName = "item"; Namespace = "http://jabber.org/protocol/disco#items"; }
        public string Name { get { return GetAttribute("name"); } }
        public Jid Jid { get { return GetAttribute("jid"); } }
    }
}

namespace agsXMPP.protocol.extensions.si
{
    /// <summary>XEP-0095 stream initiation offer.</summary>
    public class SI : Element
    {
        public SI() { TagName = "si"; Namespace = "http://jabber.org/protocol/si"; }
        public filetransfer.File File { get { return SelectSingleElement(typeof(filetransfer.File)) as filetransfer.File; } }
    }
}

namespace agsXMPP.protocol.extensions.filetransfer
{
    /// <summary>XEP-0096 file profile.</summary>
    public class File : Element
    {
        public File() { TagName = "file"; Namespace = "http://jabber.org/protocol/si/profile/file-transfer"; }
        public string Name { get { return GetAttribute("name"); } }
        public long Size { get { long s; return long.TryParse(GetAttribute("size"), out s) ? s : 0; } }
    }
}

namespace agsXMPP.protocol.Base
{
    /// <summary>A roster item's group.</summary>
    public class Group : Element
    {
        public Group() { TagName = "group"; Namespace = "jabber:iq:roster"; }
        public string Name { get { return Value; } }
    }
}

namespace agsXMPP.protocol.iq.roster
{
    /// <summary>jabber:iq:roster item.</summary>
    public class RosterItem : Element
    {
        public RosterItem() { TagName = "item"; Namespace = "jabber:iq:roster"; }
        public Jid Jid { get { return GetAttribute("jid"); } }
        public Base.Group[] GetGroups() { return Select<Base.Group>(); }
    }

    public class RosterManager
    {
        private readonly XmppClientConnection conn;
        public RosterManager(XmppClientConnection con) { conn = con; }

        public void AddRosterItem(Jid jid, string name, string group) { Set(jid, name, group); }
        public void UpdateRosterItem(Jid jid, string name, string group) { Set(jid, name, group); }

        /// <summary>Roster set of one item; an empty group gives no group element.</summary>
        private void Set(Jid jid, string name, string group)
        {
            var item = new RosterItem();
            item.SetAttribute("jid", jid);
            item.SetAttribute("name", name);
            if (!string.IsNullOrEmpty(group)) { var g = new Base.Group(); g.Value = group; item.AddChild(g); }
            var q = new Element("query", null, "jabber:iq:roster");
            q.AddChild(item);
            var iq = new IQ(IqType.set);
            iq.GenerateId();
            iq.Query = q;
            conn.Send(iq);
        }
    }
}
