using System;
using System.Collections.Generic;
using System.Windows.Forms;
using agsXMPP;
using agsXMPP.protocol.client;

namespace XMPPClienteRallevia.TransferenciaArquivo.TACliente
{
    class JanelaTACliente : Form
    {
        public JanelaTACliente(string nomeArquivo, string ipRemoto)
        {
            throw new NotImplementedException("Sending and receiving files between contacts");
        }
    }
}
