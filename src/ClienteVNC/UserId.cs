using System;

namespace ClienteVNC
{
    class UserId
    {
        public string UserName;
        public string Password;
        public string HostName;
        public string IPVNC;
        public int Porta;
        public int PortaVNC;

        public System.Net.IPAddress IP
        {
            get { throw new NotImplementedException("Remote access through the relay, and remote information"); }
        }
    }
}
