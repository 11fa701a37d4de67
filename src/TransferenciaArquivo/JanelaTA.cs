using System;
using System.Windows.Forms;

namespace XMPPClienteRallevia.TransferenciaArquivo
{
    // O que as janelas de envio e de recebimento têm em comum: o texto, o progresso e sua atualização
    // a partir da thread da transferência.
    class JanelaTA : Form
    {
        protected Label label1 = new Label { Left = 12, Top = 12, Width = 360, Height = 40 };
        protected ProgressBar progressBar1 = new ProgressBar { Left = 12, Top = 58, Width = 360 };

        public JanelaTA()
        {
            Text = Textos.transferenciadearquivos;
            ClientSize = new System.Drawing.Size(384, 96);
            Controls.Add(label1);
            Controls.Add(progressBar1);
        }

        protected void Mostrar(string texto, int progresso)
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
