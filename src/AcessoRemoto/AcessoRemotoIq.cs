/*
 * Builds an agsXMPP IQ stanza whose query child is the AcessoRemotoPacket created with the
 * instance. The constructors chain, so each one sets that query and generates an id before it
 * applies type, recipient and sender in turn. The new Query property returns the packet already
 * typed for callers.
 */
using System;
using System.Linq;
using agsXMPP.protocol.client;
using agsXMPP;

namespace XMPPClienteRallevia.AcessoRemoto
{
    /// <summary>
    /// This class represents a remote access iq
    /// </summary>
    class AcessoRemotoIq : IQ
    {
        private AcessoRemotoPacket m_AcessoRemoto = new AcessoRemotoPacket();
        
        public AcessoRemotoIq()
        {
            base.Query = m_AcessoRemoto;
            GenerateId();
        }

        public AcessoRemotoIq(IqType type)
            : this()
        {
            Type = type;
        }

        public AcessoRemotoIq(IqType type, Jid to)
            : this(type)
        {
            To = to;
        }

        public AcessoRemotoIq(IqType type, Jid to, Jid from)
            : this(type, to)
        {
            From = from;
        }


        /// <summary>
        /// AcessoRemoto query
        /// </summary>
        public new AcessoRemotoPacket Query
        {
            get { return m_AcessoRemoto; }
        }
    }
}
