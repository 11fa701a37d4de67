using System;
using System.Collections.Generic;
using System.Windows.Forms;
using agsXMPP;
using agsXMPP.protocol.client;

namespace XMPPClienteRallevia
{
    class JanelaInformacoes : Form
    {
        public JanelaInformacoes(XmppClientConnection conexao, Jid jid)
        {
            throw new NotImplementedException("Contact list tools: search, favourites, ordering and contact information");
        }
    }
}
