using System;
using agsXMPP;
using agsXMPP.protocol.client;

namespace XMPPClienteRallevia.InformacaoRemota
{
    class InformacaoRemota
    {
        public InformacaoRemota(XmppClientConnection conexao, Message msg)
        {
            throw new NotImplementedException("Remote access through the relay, and remote information");
        }
    }
}
