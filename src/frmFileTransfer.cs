using System;
using System.Collections.Generic;
using System.Windows.Forms;
using agsXMPP;
using agsXMPP.protocol.client;

namespace XMPPClienteRallevia
{
    class frmFileTransfer : Form
    {
        public frmFileTransfer(XmppClientConnection conexao, IQ iq)
        {
            throw new NotImplementedException("Sending and receiving files between contacts");
        }
    }
}
