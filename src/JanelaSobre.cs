using System;
using System.Collections.Generic;
using System.Windows.Forms;
using agsXMPP;
using agsXMPP.protocol.client;

namespace XMPPClienteRallevia
{
    class JanelaSobre : Form
    {
        public JanelaSobre()
        {
            throw new NotImplementedException("Quick messages, about, help and the remaining menu windows");
        }
    }
}
