using System;

namespace XMPPClienteRallevia
{
    class Emojis
    {
        public void baixarEmojis()
        {
            throw new NotImplementedException("Settings, themes, language and branding");
        }
    }
}
