using System;
using System.IO;
using System.Windows.Forms;
using agsXMPP;
using agsXMPP.Xml.Dom;
using agsXMPP.protocol.client;
using agsXMPP.protocol.extensions.si;
using agsXMPP.protocol.extensions.featureneg;

namespace XMPPClienteRallevia
{
    // Oferta de arquivo (SI) de qualquer cliente XMPP: aceita por in-band bytestreams (XEP-0047) para
    // Personal\ChatSeguro Downloads, ou recusa com erro.
    class frmFileTransfer : Form
    {
        private const string Ibb = "http://jabber.org/protocol/ibb";
        private XmppClientConnection conexao;
        private IQ oferta;
        private string sid, nome;
        private long tamanho, recebidos;
        private FileStream arquivo;
        private Label label1 = new Label { Left = 12, Top = 12, Width = 360, Height = 40 };
        private ProgressBar progressBar1 = new ProgressBar { Left = 12, Top = 58, Width = 360 };
        private Button button1 = new Button { Left = 216, Top = 92, Width = 75, Text = Textos.String1 };
        private Button button2 = new Button { Left = 297, Top = 92, Width = 75, Text = Textos.Cancelar };

        public frmFileTransfer(XmppClientConnection conexao, IQ iq)
        {
            this.conexao = conexao;
            oferta = iq;
            SI si = iq.SelectSingleElement(typeof(SI)) as SI;
            sid = si.GetAttribute("id");
            nome = Path.GetFileName(si.File.Name);
            tamanho = si.File.Size;
            Text = Textos.transferenciadearquivos;
            ClientSize = new System.Drawing.Size(384, 124);
            label1.Text = string.Format(Textos.receberarquivode, nome, iq.From.Bare) + " (" + tamanho + " bytes)";
            button1.Click += button1_Click;
            button2.Click += button2_Click;
            Controls.AddRange(new Control[] { label1, progressBar1, button1, button2 });
            FormClosed += (s, e) => Encerrar();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            string pasta = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\ChatSeguro Downloads";
            try
            {
                Directory.CreateDirectory(pasta);
                arquivo = File.Create(pasta + "\\" + nome);
            }
            catch (Exception erro)
            {
                label1.Text = string.Format(Textos.naofoipossivelsalvararquivo, nome) + ": " + erro.Message;
                return;
            }
            button1.Enabled = button2.Enabled = false;
            label1.Text = string.Format(Textos.recebendoarquivode, nome, oferta.From.Bare);
            conexao.OnIq += Conexao_OnIq;
            SI si = new SI();
            si.AddChild(new FeatureNeg("stream-method", Ibb));
            ReplyIq resposta = new ReplyIq(oferta, IqType.result);
            resposta.AddChild(si);
            conexao.Send(resposta);
        }

        private void button2_Click(object sender, EventArgs e)
        {
            ReplyIq resposta = new ReplyIq(oferta, IqType.error);
            resposta.SetError("cancel", "forbidden");
            conexao.Send(resposta);
            Close();
        }

        // Chega na thread da conexão: open, data (base64) e close da sessão desta oferta.
        private void Conexao_OnIq(object sender, IQ iq)
        {
            Element q = iq.Query;
            if (iq.Type != IqType.set || q == null || q.Namespace != Ibb || q.GetAttribute("sid") != sid || iq.From.ToString() != oferta.From.ToString())
                return;
            string texto = null;
            try
            {
                if (q.TagName == "data")
                {
                    byte[] bytes = Convert.FromBase64String(q.Value ?? "");
                    arquivo.Write(bytes, 0, bytes.Length);
                    recebidos += bytes.Length;
                }
                else if (q.TagName == "close")
                {
                    Encerrar();
                    texto = recebidos == tamanho ? string.Format(Textos.transferenciacompleta, nome)
                        : string.Format(Textos.errotransferenciaincompleta, recebidos + "/" + tamanho + " bytes");
                }
                conexao.Send(new ReplyIq(iq, IqType.result));
            }
            catch (Exception erro)
            {
                Encerrar();
                ReplyIq falha = new ReplyIq(iq, IqType.error);
                falha.SetError("cancel", "not-acceptable");
                conexao.Send(falha);
                texto = string.Format(Textos.errotransferenciaincompleta, erro.Message);
            }
            int progresso = tamanho > 0 ? (int)Math.Min(100, recebidos * 100 / tamanho) : 100;
            BeginInvoke(new MethodInvoker(delegate
            {
                progressBar1.Value = progresso;
                if (texto != null) label1.Text = texto;
            }));
        }

        private void Encerrar()
        {
            conexao.OnIq -= Conexao_OnIq;
            if (arquivo != null) arquivo.Close();
        }
    }
}
