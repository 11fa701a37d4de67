using System;
using System.Collections.Generic;
using System.Windows.Forms;
using agsXMPP;
using agsXMPP.protocol.client;

namespace XMPPClienteRallevia
{
    class JanelaInformacoesPessoais : Form
    {
        public JanelaInformacoesPessoais(XmppClientConnection conexao, Jid jid)
        {
            throw new NotImplementedException("Contact list tools: search, favourites, ordering and contact information");
        }
    }
}
