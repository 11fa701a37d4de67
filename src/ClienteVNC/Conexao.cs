using System;

namespace ClienteVNC
{
    class Conexao
    {
        public UserId userid;
        public ClienteNatNet clientenatnet;

        public void iniciaThreads()
        {
            throw new NotImplementedException("Remote access through the relay, and remote information");
        }

        public void iniciaThreadVNC()
        {
            throw new NotImplementedException("Remote access through the relay, and remote information");
        }

        public void enviarPacoteVNC(byte[] pacote, int tamanho)
        {
            throw new NotImplementedException("Remote access through the relay, and remote information");
        }

        public void fecharVNCServer()
        {
            throw new NotImplementedException("Remote access through the relay, and remote information");
        }

        public void fecharThreads()
        {
            throw new NotImplementedException("Remote access through the relay, and remote information");
        }
    }
}
