/*
 * Sends a one-off chat message. The constructor packs the text, subject, timestamp and sender name
 * into a MensagemRapidaPacket, attaches it to a Message addressed to jid, and sends it at once on
 * the given connection.
 */
using agsXMPP;
using agsXMPP.Xml;
using agsXMPP.protocol;
using agsXMPP.protocol.x;
using agsXMPP.protocol.iq.roster;
using agsXMPP.protocol.client;
using agsXMPP.protocol.iq.disco;

namespace XMPPClienteRallevia.MensagemRapida
{
    class MensagemRapida
    {
        XmppClientConnection conexao;
        Jid jid;

        public MensagemRapida(XmppClientConnection conexao, Jid jid, Usuario usuarioremoto, string mensagem, string assunto)
        {
            this.conexao = conexao;
            this.jid = jid;

            MensagemRapidaPacket subel = new MensagemRapidaPacket();
            subel.Mensagem = mensagem;
            subel.Assunto = assunto;
            subel.Data = dataHora();
            // De carries usuarioremoto's display name, not a Jid.
            subel.De = usuarioremoto.Nome;

            Message msg = new Message();
            msg.To = jid;
            msg.AddChild(subel);
            conexao.Send(msg);
        }

        public string dataHora()
        {
            return "";
        }
    }
}
