using System.Net;

namespace ClienteVNC
{
    /// <summary>
    /// Connection details of the sharing side: the relay (host, port, credentials) and the local VNC server
    /// (IPVNC:PortaVNC).
    /// </summary>
    class UserId
    {
        public int Porta { get; set; }
        public IPAddress IP { get; set; }
        public string HostName { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string IPVNC { get; set; }
        public int PortaVNC { get; set; }
    }
}
