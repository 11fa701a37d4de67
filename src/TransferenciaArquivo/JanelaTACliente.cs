using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using XMPPClienteRallevia.TransferenciaArquivo.TAServidor;

namespace XMPPClienteRallevia.TransferenciaArquivo.TACliente
{
    // Envia o arquivo ao IP do REQOK pela porta fixa de JanelaTAServidor: nome, tamanho e os bytes.
    class JanelaTACliente : Form
    {
        private Label label1 = new Label { Left = 12, Top = 12, Width = 360, Height = 40 };
        private ProgressBar progressBar1 = new ProgressBar { Left = 12, Top = 58, Width = 360 };

        public JanelaTACliente(string nomeArquivo, string ipRemoto)
        {
            Text = Textos.transferenciadearquivos;
            ClientSize = new System.Drawing.Size(384, 96);
            label1.Text = Textos.Enviandoarquivo + " " + Path.GetFileName(nomeArquivo);
            Controls.Add(label1);
            Controls.Add(progressBar1);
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

        private void Mostrar(string texto, int progresso)
        {
            try
            {
                BeginInvoke(new MethodInvoker(delegate
                {
                    if (texto != null) label1.Text = texto;
                    if (progresso >= 0) progressBar1.Value = progresso;
                }));
            }
            catch (InvalidOperationException) { } // janela já fechada
        }
    }
}
