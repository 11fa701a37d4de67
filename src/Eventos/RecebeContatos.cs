/*
 * Hooks handlers onto the roster start, item and end events and the IQ event of the XMPP
 * connection passed to the constructor.
 */
using agsXMPP;
using agsXMPP.protocol.iq.roster;
using agsXMPP.protocol.client;

namespace XMPPClienteRallevia.Eventos
{
    class RecebeContatos
    {

        /// <summary>
        /// Events raised before this constructor runs are not seen, so build it before the
        /// connection starts its roster exchange.
        /// </summary>
        public RecebeContatos(XmppClientConnection Conexao)
        {

            Conexao.OnRosterStart += new ObjectHandler(Conexao_OnRosterStart);
            Conexao.OnRosterEnd += new ObjectHandler(Conexao_OnRosterEnd);
            Conexao.OnRosterItem += new XmppClientConnection.RosterHandler(Conexao_OnRosterItem);
            Conexao.OnIq += new agsXMPP.protocol.client.IqHandler(Conexao_OnIq);

        }


        void Conexao_OnRosterStart(object sender)
        {
        }

        void Conexao_OnRosterEnd(object sender)
        {
        }

        void Conexao_OnRosterItem(object sender, RosterItem item)
        {
        }

        void Conexao_OnIq(object sender, IQ iq)
        {
        }

        

    }
}
