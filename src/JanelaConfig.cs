using System;
using System.Collections.Generic;
using System.Windows.Forms;
using agsXMPP;
using agsXMPP.protocol.client;

namespace XMPPClienteRallevia
{
    class JanelaConfig : Form
    {
        public JanelaConfig(Config configuracoes)
        {
            throw new NotImplementedException("Settings, themes, language and branding");
        }
    }
}
