/*
 * Builds an XMPP IQ stanza whose query child is a ConferenciaPacket; the chained constructors add
 * the type, recipient and sender on top of a freshly generated id.
 */
using agsXMPP;
using agsXMPP.protocol;
using agsXMPP.protocol.client;
using agsXMPP.Xml.Dom;
using agsXMPP.protocol.iq.disco;

namespace XMPPClienteRallevia.Conferencia
{
    class ConferenciaIq : IQ
    {
        private ConferenciaPacket m_Conferencia = new ConferenciaPacket();

        public ConferenciaIq()
        {
            // The same packet instance is the base query and the one returned by Query, so changes
            // made through Query appear in the stanza that is sent.
            base.Query = m_Conferencia;
            this.GenerateId();
        }

        public ConferenciaIq(IqType type) : this()
        {
            this.Type = type;
        }

        public ConferenciaIq(IqType type, Jid to) : this(type)
        {
            this.To = to;
        }

        public ConferenciaIq(IqType type, Jid to, Jid from) : this(type, to)
        {
            this.From = from;
        }

        public ConferenciaPacket Query
        {
            get { return m_Conferencia; }
        }
    }
}
