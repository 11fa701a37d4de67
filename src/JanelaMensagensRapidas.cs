using System;
using System.Collections.Generic;
using System.Windows.Forms;
using agsXMPP;
using agsXMPP.protocol.client;

namespace XMPPClienteRallevia
{
    class JanelaMensagensRapidas : Form
    {
        public JanelaMensagensRapidas(XmppClientConnection conexao, Dictionary<string, Jid> usuariosJid, Dictionary<string, Usuario> usuarios)
        {
            throw new NotImplementedException("Quick messages, about, help and the remaining menu windows");
        }
    }
}
