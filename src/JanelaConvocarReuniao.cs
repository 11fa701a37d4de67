using System;
using System.Collections.Generic;
using System.Windows.Forms;
using agsXMPP;
using agsXMPP.protocol.client;

namespace XMPPClienteRallevia
{
    class JanelaConvocarReuniao : Form
    {
        public JanelaConvocarReuniao()
        {
            throw new NotImplementedException("Quick messages, about, help and the remaining menu windows");
        }
    }
}
