using System;

namespace XMPPClienteRallevia
{
    class Historico
    {
        public void salvarMensagem(string textoFormatado, string contato, string usuario)
        {
            throw new NotImplementedException("Chat with a contact");
        }
    }
}
