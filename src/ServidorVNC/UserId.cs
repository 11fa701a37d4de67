/*
 * Groups the port, IP address, host name, credentials and remote user name for one connection
 * target.
 */
using System.Net;

namespace ServidorVNC
{
    class UserId
    {
        public int Porta { get; set; }
        public IPAddress IP { get; set; }
        public string HostName { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string RemoteUserName { get; set; }
    }
}
