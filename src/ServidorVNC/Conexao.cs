using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ServidorVNC
{
    /// <summary>
    /// The viewing side of a remote access: a VNC viewer started on the local port PortaLocal, and a relay session
    /// as UserName naming RemoteUserName, so the relay pairs it with that user's sharing session; bytes pass both
    /// ways until either side closes.
    /// </summary>
    class Conexao
    {
        public const int PortaLocal = 5901;
        public UserId userid;

        private TcpClient relay;
        private TcpClient visualizador;
        private Process processoVisualizador;

        public void iniciaThreads()
        {
            Thread t = new Thread(sessao);
            t.IsBackground = true;
            t.Start();
        }

        private void sessao()
        {
            TcpListener escuta = new TcpListener(IPAddress.Loopback, PortaLocal);
            try
            {
                escuta.Start();
                processoVisualizador = Process.Start(new ProcessStartInfo("vncviewer", "127.0.0.1::" + PortaLocal) { UseShellExecute = false });
                if (!escuta.Server.Poll(30000000, SelectMode.SelectRead))
                    throw new TimeoutException("o visualizador VNC não conectou");
                visualizador = escuta.AcceptTcpClient();
                escuta.Stop();

                relay = new TcpClient(userid.HostName, userid.Porta);
                NetworkStream r = relay.GetStream();
                r.Read(new byte[1024], 0, 1024);
                byte[] auth = Encoding.ASCII.GetBytes("AUTH natnet " + userid.Password + " " + userid.UserName + " " + userid.RemoteUserName);
                r.Write(auth, 0, auth.Length);
                if (ler(r, 7) != "AUTH OK" || ler(r, 7) != "OPENVNC")
                    throw new Exception("o relay recusou a conexão");
                Console.WriteLine("ACESSO REMOTO ABERTO: " + userid.RemoteUserName);
                NetworkStream v = visualizador.GetStream();
                Thread volta = new Thread(() => passar(r, v));
                volta.IsBackground = true;
                volta.Start();
                passar(v, r);
            }
            catch (Exception ex)
            {
                Console.WriteLine("ACESSO REMOTO ENCERRADO: " + ex.Message);
            }
            escuta.Stop();
            fechar();
        }

        private static string ler(NetworkStream s, int tamanho)
        {
            byte[] b = new byte[tamanho];
            int lidos = 0, n;
            while (lidos < tamanho && (n = s.Read(b, lidos, tamanho - lidos)) > 0)
                lidos += n;
            return Encoding.ASCII.GetString(b, 0, lidos);
        }

        private void passar(NetworkStream de, NetworkStream para)
        {
            byte[] buffer = new byte[65536];
            try
            {
                int lidos;
                while ((lidos = de.Read(buffer, 0, buffer.Length)) > 0)
                    para.Write(buffer, 0, lidos);
            }
            catch (Exception) { }
            fechar();
        }

        private void fechar()
        {
            if (relay != null)
                relay.Close();
            if (visualizador != null)
                visualizador.Close();
            try
            {
                if (processoVisualizador != null && !processoVisualizador.HasExited)
                    processoVisualizador.Kill();
            }
            catch (Exception) { }
        }
    }
}
