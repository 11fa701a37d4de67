using System;
using System.Collections.Generic;
using System.Windows.Forms;
using agsXMPP;
using agsXMPP.protocol.client;

namespace XMPPClienteRallevia
{
    class JanelaAlerta : Form
    {
        public JanelaAlerta(string textoAlerta)
        {
            throw new NotImplementedException("Broadcast messages, alerts and server notifications");
        }
    }
}
