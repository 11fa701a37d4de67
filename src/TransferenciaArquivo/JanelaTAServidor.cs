using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;

namespace XMPPClienteRallevia.TransferenciaArquivo.TAServidor
{
    // Recebe uma transferência pela porta fixa: nome, tamanho e os bytes, gravados em Personal\ChatSeguro Downloads.
    class JanelaTAServidor : JanelaTA
    {
        public const int Porta = 8585;
        private TcpListener servidor;

        public JanelaTAServidor()
        {
            try
            {
                servidor = new TcpListener(IPAddress.Any, Porta);
                servidor.Start();
                Load += (s, e) => new Thread(Receber) { IsBackground = true }.Start();
                FormClosed += (s, e) => servidor.Stop();
            }
            catch (SocketException erro)
            {
                label1.Text = string.Format(Textos.errotransferenciaincompleta, erro.Message);
            }
        }

        private void Receber()
        {
            try
            {
                using (TcpClient cliente = servidor.AcceptTcpClient())
                {
                    servidor.Stop();
                    BinaryReader leitor = new BinaryReader(cliente.GetStream());
                    string nome = Path.GetFileName(leitor.ReadString());
                    long tamanho = leitor.ReadInt64(), recebidos = 0;
                    Mostrar(string.Format(Textos.recebendoarquivo, nome), 0);
                    string pasta = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\ChatSeguro Downloads";
                    Directory.CreateDirectory(pasta);
                    using (FileStream arquivo = File.Create(pasta + "\\" + nome))
                    {
                        byte[] buffer = new byte[65536];
                        int n;
                        while (recebidos < tamanho && (n = leitor.Read(buffer, 0, (int)Math.Min(buffer.Length, tamanho - recebidos))) > 0)
                        {
                            arquivo.Write(buffer, 0, n);
                            recebidos += n;
                            Mostrar(null, (int)(recebidos * 100 / tamanho));
                        }
                    }
                    if (recebidos < tamanho)
                        throw new EndOfStreamException(recebidos + "/" + tamanho + " bytes");
                    Mostrar(string.Format(Textos.transferenciacompleta, nome), 100);
                }
            }
            catch (Exception erro)
            {
                Mostrar(string.Format(Textos.errotransferenciaincompleta, erro.Message), -1);
            }
        }
    }
}
