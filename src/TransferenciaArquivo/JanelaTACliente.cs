using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using XMPPClienteRallevia.TransferenciaArquivo.TAServidor;

namespace XMPPClienteRallevia.TransferenciaArquivo.TACliente
{
    // Envia o arquivo ao IP do REQOK pela porta fixa de JanelaTAServidor: nome, tamanho e os bytes.
    class JanelaTACliente : JanelaTA
    {

        public JanelaTACliente(string nomeArquivo, string ipRemoto)
        {
            label1.Text = Textos.Enviandoarquivo + " " + Path.GetFileName(nomeArquivo);
            Load += (s, e) => new Thread(() => Enviar(nomeArquivo, ipRemoto)) { IsBackground = true }.Start();
        }

        private void Enviar(string caminho, string ip)
        {
            try
            {
                using (FileStream arquivo = File.OpenRead(caminho))
                using (TcpClient cliente = new TcpClient())
                {
                    // O REQOK sai antes de o outro lado abrir a porta: tenta por alguns segundos.
                    for (int i = 0; ; i++)
                    {
                        try { cliente.Connect(ip, JanelaTAServidor.Porta); break; }
                        catch (SocketException) when (i < 20) { Thread.Sleep(250); }
                    }
                    BinaryWriter escritor = new BinaryWriter(cliente.GetStream());
                    escritor.Write(Path.GetFileName(caminho));
                    escritor.Write(arquivo.Length);
                    byte[] buffer = new byte[65536];
                    long enviados = 0;
                    int n;
                    while ((n = arquivo.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        escritor.Write(buffer, 0, n);
                        enviados += n;
                        Mostrar(null, (int)(enviados * 100 / arquivo.Length));
                    }
                    escritor.Flush();
                }
                Mostrar(string.Format(Textos.transferenciacompleta, Path.GetFileName(caminho)), 100);
            }
            catch (Exception erro)
            {
                Mostrar(string.Format(Textos.errotransferenciaincompleta, erro.Message), -1);
            }
        }
    }
}
