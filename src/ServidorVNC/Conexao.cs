using System;

namespace ServidorVNC
{
    class Conexao
    {
        public UserId userid;

        public void iniciaThreads()
        {
            throw new NotImplementedException("Remote access through the relay, and remote information");
        }
    }
}
