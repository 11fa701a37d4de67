// Stand-in for the XMPP client library's connection, written from how the project's callers use it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using agsXMPP.Factory;
using agsXMPP.Xml.Dom;
using agsXMPP.protocol.client;
using agsXMPP.protocol.iq.roster;

namespace agsXMPP
{
    /// <summary>Client connection: TCP, stream, SASL PLAIN, bind, session, roster; events are raised on its reader thread.</summary>
    public class XmppClientConnection
    {
        public delegate void RosterHandler(object sender, RosterItem item);

        public event ObjectHandler OnLogin, OnClose, OnRosterStart, OnRosterEnd;
        public event RosterHandler OnRosterItem;
        public event MessageHandler OnMessage;
        public event PresenceHandler OnPresence;
        public event IqHandler OnIq;
        public event ErrorHandler OnError, OnSocketError;
        public event XmppElementHandler OnAuthError, OnStreamError;
        public event XmlHandler OnReadXml, OnWriteXml;

        private const string StreamsNs = "http://etherx.jabber.org/streams";
        private readonly object lk = new object();
        private Session cur;

        private class Session
        {
            internal TcpClient Tcp;
            internal Stream Net;
            internal bool Closing, EndSent, Eof;
        }

        public XmppClientConnection() { IqGrabber = new IqGrabber(this); }

        public string Server { get; set; }
        /// <summary>TCP host; null means Server.</summary>
        public string ConnectServer { get; set; }
        public int Port { get; set; } = 5222;
        /// <summary>The local part used for SASL.</summary>
        public string Username { get; set; }
        public string Password { get; set; }
        public string Resource { get; set; }
        public string Status { get; set; }
        public ShowType Show { get; set; } = ShowType.NONE;
        public Jid MyJID { get; private set; }
        public bool Authenticated { get { return XmppConnectionState == XmppConnectionState.Connected; } }
        public XmppConnectionState XmppConnectionState { get; private set; }
        public IqGrabber IqGrabber { get; private set; }

        public void Open()
        {
            Session s;
            lock (lk)
            {
                if (cur != null && !cur.Closing) return;
                s = cur = new Session();
                XmppConnectionState = XmppConnectionState.Connecting;
            }
            IqGrabber.Clear();
            new Thread(() => Run(s)) { IsBackground = true, Name = "XmppClientConnection" }.Start();
        }

        /// <summary>Sends a stanza while the session is up; does nothing otherwise.</summary>
        public void Send(Element e)
        {
            Session s;
            lock (lk) { s = cur; if (s == null || s.Closing || XmppConnectionState != XmppConnectionState.Connected) return; }
            try { Write(s, Stanza(e)); }
            catch (Exception) { Drop(s.Tcp); }
        }

        public void SendMyPresence()
        {
            var p = new Presence();
            if (Show != ShowType.NONE) p.SetTag("show", Show.ToString());
            if (Status != null) p.SetTag("status", Status);
            Send(p);
        }

        /// <summary>Closes the stream gracefully; OnClose follows from the reader thread.</summary>
        public void Close() { Stop(true); }

        /// <summary>Drops the socket; OnClose follows from the reader thread.</summary>
        public void SocketDisconnect() { Stop(false); }

        private void Stop(bool graceful)
        {
            Session s;
            TcpClient t;
            lock (lk) { s = cur; if (s == null || s.Closing) return; s.Closing = true; t = s.Tcp; }
            if (graceful && s.Net != null) try { Write(s, "</stream:stream>"); } catch (Exception) { }
            Drop(t);
        }

        private static void Drop(TcpClient t)
        {
            if (t == null) return;
            try { t.Client.Shutdown(SocketShutdown.Both); } catch (Exception) { }
            try { t.Close(); } catch (Exception) { }
        }

        private static string Stanza(Element e)
        {
            var sb = new StringBuilder();
            e.Write(sb, "jabber:client");
            return sb.ToString();
        }

        private void Write(Session s, string xml)
        {
            byte[] b = Encoding.UTF8.GetBytes(xml);
            lock (s)
            {
                if (xml == "</stream:stream>") { if (s.EndSent) return; s.EndSent = true; }
                s.Net.Write(b, 0, b.Length);
                OnWriteXml?.Invoke(this, xml);
            }
        }

        private void Run(Session s)
        {
            bool connected = false;
            try
            {
                var tcp = new TcpClient();
                lock (lk) { s.Tcp = tcp; if (s.Closing) return; }
                tcp.Connect(ConnectServer ?? Server, Port);
                connected = true;
                s.Net = new ReadLog(tcp.GetStream(), this, s);
                XmlReader r = Login(s);
                Element el;
                while (r != null && (el = Next(r)) != null) Dispatch(s, el);
            }
            catch (Exception ex)
            {
                if (!s.Closing && !s.Eof)
                {
                    if (ex is IOException || ex is SocketException || ex is ObjectDisposedException) OnSocketError?.Invoke(this, ex);
                    else OnError?.Invoke(this, ex);
                }
            }
            finally
            {
                if (connected && !s.Closing) try { Write(s, "</stream:stream>"); } catch (Exception) { }
                bool wasClosing;
                lock (lk)
                {
                    wasClosing = s.Closing;
                    s.Closing = true;
                    if (cur == s) XmppConnectionState = XmppConnectionState.Disconnected;
                }
                Drop(s.Tcp);
                if (connected || wasClosing) OnClose?.Invoke(this);
            }
        }

        /// <summary>Stream, SASL PLAIN, bind, session. Returns the reader for the session, or null when the login ended.</summary>
        private XmlReader Login(Session s)
        {
            XmlReader r = StartStream(s);
            if (Next(r) == null) return null;
            string plain = Convert.ToBase64String(Encoding.UTF8.GetBytes("\0" + Username + "\0" + Password));
            Write(s, "<auth xmlns='urn:ietf:params:xml:ns:xmpp-sasl' mechanism='PLAIN'>" + plain + "</auth>");
            Element a = Next(r);
            if (a == null) return null;
            if (a.TagName != "success")
            {
                OnAuthError?.Invoke(this, a);
                Close();
                return null;
            }
            r = StartStream(s);
            if (Next(r) == null) return null;

            var bind = new IQ(IqType.set);
            bind.GenerateId();
            var b = new Element("bind", null, "urn:ietf:params:xml:ns:xmpp-bind");
            if (!string.IsNullOrEmpty(Resource)) b.SetTag("resource", Resource);
            bind.AddChild(b);
            IQ res = Request(s, r, bind);
            if (res == null) return null;
            MyJID = res.Query.GetTag("jid");

            var sess = new IQ(IqType.set);
            sess.GenerateId();
            sess.AddChild(new Element("session", null, "urn:ietf:params:xml:ns:xmpp-session"));
            if (Request(s, r, sess) == null) return null;

            lock (lk) { if (s.Closing) return null; XmppConnectionState = XmppConnectionState.Connected; }
            OnLogin?.Invoke(this);
            var roster = new IQ(IqType.get);
            roster.Query = new Element("query", null, "jabber:iq:roster");
            IqGrabber.SendIq(roster, RosterResult);
            return r;
        }

        private XmlReader StartStream(Session s)
        {
            Write(s, "<?xml version='1.0'?><stream:stream to='" + Server + "' xmlns='jabber:client' xmlns:stream='" + StreamsNs + "' version='1.0'>");
            XmlReader r = ElementReader.Create(s.Net);
            while (r.Read())
                if (r.NodeType == XmlNodeType.Element && r.LocalName == "stream" && r.NamespaceURI == StreamsNs) return r;
            throw new EndOfStreamException();
        }

        /// <summary>Writes an IQ of the login and waits for its reply; a failed reply is an error.</summary>
        private IQ Request(Session s, XmlReader r, IQ iq)
        {
            string id = iq.GetAttribute("id");
            Write(s, Stanza(iq));
            Element e;
            while ((e = Next(r)) != null)
            {
                var reply = e as IQ;
                if (reply == null || reply.GetAttribute("id") != id) continue;
                if (reply.Type != IqType.result) throw new InvalidOperationException("Login step failed: " + reply);
                return reply;
            }
            return null;
        }

        /// <summary>The next stanza-level element, or null when the stream has ended (server close or stream error).</summary>
        private Element Next(XmlReader r)
        {
            while (r.Read())
            {
                if (r.NodeType == XmlNodeType.EndElement) return null;
                if (r.NodeType != XmlNodeType.Element) continue;
                Element e = ElementReader.Read(r);
                if (e.TagName == "error" && e.Namespace == StreamsNs)
                {
                    OnStreamError?.Invoke(this, e);
                    return null;
                }
                return e;
            }
            return null;
        }

        private void Dispatch(Session s, Element el)
        {
            if (el is Message) { OnMessage?.Invoke(this, (Message)el); return; }
            if (el is Presence) { OnPresence?.Invoke(this, (Presence)el); return; }
            var iq = el as IQ;
            if (iq == null) return;
            if ((iq.Type == IqType.result || iq.Type == IqType.error) && IqGrabber.Handle(iq)) return;
            Element q = iq.Query;
            if (iq.Type == IqType.set && q != null && q.TagName == "query" && q.Namespace == "jabber:iq:roster")
            {
                var ack = new IQ(IqType.result);
                ack.SetAttribute("id", iq.GetAttribute("id"));
                if (iq.From != null) ack.To = iq.From;
                Send(ack);
                foreach (RosterItem item in q.Select<RosterItem>()) OnRosterItem?.Invoke(this, item);
                return;
            }
            OnIq?.Invoke(this, iq);
        }

        private void RosterResult(object sender, IQ iq, object data)
        {
            OnRosterStart?.Invoke(this);
            if (iq.Type == IqType.result && iq.Query != null)
                foreach (RosterItem item in iq.Query.Select<RosterItem>()) OnRosterItem?.Invoke(this, item);
            OnRosterEnd?.Invoke(this);
        }

        /// <summary>The socket's stream, passing every chunk read to OnReadXml as text.</summary>
        private class ReadLog : Stream
        {
            private readonly Stream inner;
            private readonly XmppClientConnection conn;
            private readonly Session s;
            private readonly Decoder dec = Encoding.UTF8.GetDecoder();

            internal ReadLog(Stream inner, XmppClientConnection conn, Session s) { this.inner = inner; this.conn = conn; this.s = s; }

            public override int Read(byte[] buffer, int offset, int count)
            {
                int n = inner.Read(buffer, offset, count);
                if (n == 0) { s.Eof = true; return 0; }
                var chars = new char[dec.GetCharCount(buffer, offset, n)];
                dec.GetChars(buffer, offset, n, chars, 0);
                if (chars.Length > 0) conn.OnReadXml?.Invoke(conn, new string(chars));
                return n;
            }

            public override void Write(byte[] buffer, int offset, int count) { inner.Write(buffer, offset, count); }
            public override void Flush() { inner.Flush(); }
            public override bool CanRead { get { return true; } }
            public override bool CanWrite { get { return true; } }
            public override bool CanSeek { get { return false; } }
            public override long Length { get { throw new NotSupportedException(); } }
            public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
            public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
            public override void SetLength(long value) { throw new NotSupportedException(); }
        }
    }

    /// <summary>Sends IQs and calls back when the reply with the same id arrives (result or error).</summary>
    public class IqGrabber
    {
        private readonly XmppClientConnection conn;
        private readonly Dictionary<string, KeyValuePair<IqCB, object>> pending = new Dictionary<string, KeyValuePair<IqCB, object>>();

        internal IqGrabber(XmppClientConnection c) { conn = c; }

        public void SendIq(IQ iq, IqCB cb) { SendIq(iq, cb, null); }

        public void SendIq(IQ iq, IqCB cb, object state)
        {
            if (iq.GetAttribute("id") == null) iq.GenerateId();
            lock (pending) pending[iq.GetAttribute("id")] = new KeyValuePair<IqCB, object>(cb, state);
            conn.Send(iq);
        }

        internal bool Handle(IQ iq)
        {
            string id = iq.GetAttribute("id");
            KeyValuePair<IqCB, object> p;
            lock (pending) { if (id == null || !pending.TryGetValue(id, out p)) return false; pending.Remove(id); }
            if (p.Key != null) p.Key(conn, iq, p.Value);
            return true;
        }

        internal void Clear() { lock (pending) pending.Clear(); }
    }
}
