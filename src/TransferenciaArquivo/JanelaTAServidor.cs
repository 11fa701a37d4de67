using System;
using System.Collections.Generic;
using System.Windows.Forms;
using agsXMPP;
using agsXMPP.protocol.client;

namespace XMPPClienteRallevia.TransferenciaArquivo.TAServidor
{
    class JanelaTAServidor : Form
    {
        public JanelaTAServidor()
        {
            throw new NotImplementedException("Sending and receiving files between contacts");
        }
    }
}
