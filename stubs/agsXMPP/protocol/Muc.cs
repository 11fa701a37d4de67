// Stand-in for the XMPP client library's multi-user chat and bookmark members that JanelaMUC calls, written from its use.
using agsXMPP.Xml.Dom;
using agsXMPP.protocol.client;

namespace agsXMPP.protocol.x.muc
{
    public partial class User
    {
        /// <summary>Whether the muc#user x carries &lt;status code='code'/&gt;.</summary>
        public bool HasStatus(int code)
        {
            foreach (Element e in Children()) if (e.TagName == "status" && e.GetAttribute("code") == code.ToString()) return true;
            return false;
        }
    }

    public partial class MucManager
    {
        /// <summary>Enters (or creates) a room: presence to room/nick with the muc x.</summary>
        public void JoinRoom(Jid room, string nickname) { SendPresence(room, nickname, null, new Element("x", null, "http://jabber.org/protocol/muc")); }

        public void LeaveRoom(Jid room, string nickname) { SendPresence(room, nickname, "unavailable", null); }

        private void SendPresence(Jid room, string nickname, string type, Element x)
        {
            var p = new Presence();
            p.SetAttribute("to", room.Bare + "/" + nickname);
            p.SetAttribute("type", type);
            if (x != null) p.AddChild(x);
            conn.Send(p);
        }

        /// <summary>Owner submits the default configuration, which unlocks a newly created room.</summary>
        public void AcceptDefaultConfiguration(Jid room)
        {
            var q = new Element("query", null, "http://jabber.org/protocol/muc#owner");
            var x = new Element("x", null, "jabber:x:data");
            x.SetAttribute("type", "submit");
            q.AddChild(x);
            var iq = new IQ(IqType.set);
            iq.To = room.Bare;
            iq.Query = q;
            conn.IqGrabber.SendIq(iq, null);
        }

        /// <summary>Invitation sent straight to the invitee: a body, the jabber:x:conference x and a muc#user invite from this user.</summary>
        public void Invite(Jid to, Jid room, string reason, string body)
        {
            var i = new Invite();
            i.SetAttribute("from", conn.MyJID);
            if (reason != null) i.SetTag("reason", reason);
            var u = new User();
            u.AddChild(i);
            var c = new x.Conference();
            c.SetAttribute("jid", room.Bare);
            var m = new Message();
            m.To = to;
            m.Body = body;
            m.AddChild(c);
            m.AddChild(u);
            conn.Send(m);
        }
    }
}

namespace agsXMPP.protocol.extensions.bookmarks
{
    public partial class Conference
    {
        public Conference(Jid jid, string name, string nickname, bool autoJoin) : this()
        {
            SetAttribute("jid", jid.Bare);
            SetAttribute("name", name);
            SetAttribute("autojoin", autoJoin ? "true" : "false");
            if (nickname != null) SetTag("nick", nickname);
        }
    }

    public partial class BookmarkManager
    {
        /// <summary>Private XML storage set: the given conferences replace the stored storage:bookmarks.</summary>
        public void StoreBookmarks(Conference[] conferences)
        {
            var s = new Storage();
            foreach (Conference c in conferences) s.AddChild(c);
            var p = new iq.@private.Private();
            p.AddChild(s);
            var q = new IQ(IqType.set);
            q.Query = p;
            conn.IqGrabber.SendIq(q, null);
        }
    }
}
