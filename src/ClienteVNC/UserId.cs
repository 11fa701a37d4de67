namespace ClienteVNC
{
    /// <summary>
    /// Connection details of the sharing side: those of the relay session (ServidorVNC.UserId) and the local VNC
    /// server (IPVNC:PortaVNC).
    /// </summary>
    class UserId : ServidorVNC.UserId
    {
        public string IPVNC { get; set; }
        public int PortaVNC { get; set; }
    }
}
