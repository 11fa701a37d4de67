using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;

namespace ClienteVNC
{
    /// <summary>
    /// The sharing side of a remote access: the relay session (ClienteNatNet) on a worker thread and, after
    /// OPENVNC, the leg to the local VNC server (x11vnc serving this display, started here), bytes passed both ways.
    /// </summary>
    class Conexao
    {
        public UserId userid;
        public ClienteNatNet clientenatnet;

        private Process servidorVNC;
        private TcpClient vnc;
        private NetworkStream vncStream;

        public void iniciaThreads()
        {
            Thread t = new Thread(() =>
            {
                try
                {
                    new ClienteNatNet(this, userid);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("ACESSO REMOTO ENCERRADO: " + ex.Message);
                    try { clientenatnet.close(); } catch (Exception) { }
                }
            });
            t.IsBackground = true;
            t.Start();
        }

        public void iniciaThreadVNC()
        {
            servidorVNC = Process.Start(new ProcessStartInfo("x11vnc", "-localhost -rfbport " + userid.PortaVNC + " -desktop " + userid.UserName + " -nopw -once -quiet") { UseShellExecute = false });
            for (int i = 0; vnc == null; i++)
            {
                try
                {
                    vnc = new TcpClient(userid.IPVNC, userid.PortaVNC);
                }
                catch (SocketException)
                {
                    if (i == 50 || servidorVNC.HasExited)
                        throw;
                    Thread.Sleep(200);
                }
            }
            vncStream = vnc.GetStream();
            Thread t = new Thread(recebeVNC);
            t.IsBackground = true;
            t.Start();
        }

        private void recebeVNC()
        {
            byte[] buffer = new byte[65536];
            try
            {
                int lidos;
                while ((lidos = vncStream.Read(buffer, 0, buffer.Length)) > 0)
                    clientenatnet.enviarPacote(buffer, lidos);
            }
            catch (Exception) { }
            clientenatnet.close();
        }

        public void enviarPacoteVNC(byte[] pacote, int tamanho)
        {
            try
            {
                vncStream.Write(pacote, 0, tamanho);
            }
            catch (Exception)
            {
                clientenatnet.close();
            }
        }

        public void fecharVNCServer()
        {
            try
            {
                if (servidorVNC != null && !servidorVNC.HasExited)
                    servidorVNC.Kill();
            }
            catch (InvalidOperationException) { }
            catch (Win32Exception) { }
        }

        public void fecharThreads()
        {
            if (vnc != null)
                vnc.Close();
        }
    }
}
