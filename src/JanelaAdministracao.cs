using System;
using System.Collections.Generic;
using System.Windows.Forms;
using agsXMPP;
using agsXMPP.protocol.client;

namespace XMPPClienteRallevia
{
    class JanelaAdministracao : Form
    {
        public JanelaAdministracao(Jid usuarioJid, XmppClientConnection conexao, Dictionary<string, Jid> usuariosJid)
        {
            throw new NotImplementedException("Quick messages, about, help and the remaining menu windows");
        }
    }
}
