using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using agsXMPP;
using agsXMPP.protocol.client;
using Message = agsXMPP.protocol.client.Message;

namespace XMPPClienteRallevia
{
    /// <summary>
    /// Conversa com um contato: linhas "[data]jid: texto" como no histórico, envio pela conexão,
    /// pedido de atenção, histórico local e mensagens anteriores do webservice.
    /// </summary>
    public class JanelaChat : Form
    {
        const string NsAtencao = "urn:xmpp:attention:0";
        const int QuantidadeAnteriores = 50;

        private Jid contato;
        internal XmppClientConnection conexao;
        private Usuario eu, remoto;
        private Contatos.ContatosDB contatosDB;
        internal readonly bool assinante;
        private bool conectado = true;
        private int status;
        private Config configuracoes = Config.Instance;
        private Historico historico = new Historico();

        private Label labelContato = new Label { Dock = DockStyle.Top, Height = 20 };
        private TextBox textBoxConversa = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, BackColor = SystemColors.Window };
        private TextBox textBoxMensagem = new TextBox { Dock = DockStyle.Fill, Multiline = true };
        internal FlowLayoutPanel painelBotoes = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
        private Button buttonEnviar = new Button { Text = Textos.Enviar, AutoSize = true };
        private Button buttonAtencao = new Button { Text = Textos.chamaratencao, AutoSize = true };
        private Button buttonAnteriores = new Button { Text = Textos.carregaranteriores, AutoSize = true };
        private Button buttonArquivo = new Button { Text = Textos.enviararquivo, AutoSize = true };
        private Timer timerFlash = new Timer { Interval = 700 };

        public JanelaChat(Jid contato, XmppClientConnection conexao, int status, Usuario eu, Usuario remoto, Temas tema, Contatos.ContatosDB contatosDB, bool assinante)
        {
            this.contato = contato;
            this.conexao = conexao;
            this.status = status;
            this.eu = eu;
            this.remoto = remoto;
            if (remoto.Login == null)
                remoto.Login = contato.Bare;
            this.contatosDB = contatosDB;
            this.assinante = assinante;

            Size = new Size(460, 380);
            Panel painelEnvio = new Panel { Dock = DockStyle.Bottom, Height = 60 };
            painelEnvio.Controls.Add(textBoxMensagem);
            painelBotoes.Controls.AddRange(new Control[] { buttonEnviar, buttonAtencao, buttonAnteriores, buttonArquivo });
            Controls.Add(textBoxConversa);
            Controls.Add(labelContato);
            Controls.Add(painelEnvio);
            Controls.Add(painelBotoes);

            buttonEnviar.Click += (s, e) => enviar();
            buttonAtencao.Click += (s, e) => chamarAtencao();
            buttonAnteriores.Click += (s, e) => carregarAnteriores();
            buttonArquivo.Click += (s, e) => escolherArquivo();
            textBoxConversa.MouseClick += textBoxConversa_MouseClick;
            textBoxMensagem.KeyDown += textBoxMensagem_KeyDown;
            timerFlash.Tick += (s, e) => Text = Text == titulo() ? string.Format(Textos.novamensagemde, nome()) : titulo();
            Activated += (s, e) => pararFlash();
            FormClosing += JanelaChat_FormClosing;
            Disposed += (s, e) => timerFlash.Dispose();

            Text = titulo();
            atualizaRotulo();
            atualizaPermissoes(eu);

            contatosDB.usuario = eu.Login;
            contatosDB.LoadFromFile();
            contatosDB.adicionarContato(contato.Bare);
        }

        private string nome() { return string.IsNullOrEmpty(remoto.Nome) ? contato.Bare : remoto.Nome; }

        private string titulo() { return string.Format(Textos.conversacom, nome()); }

        private void textBoxMensagem_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter && !e.Shift)
            {
                e.SuppressKeyPress = true;
                enviar();
            }
        }

        private void enviar()
        {
            if (textBoxMensagem.Text.Trim().Length == 0)
                return;
            if (enviarMensagem(textBoxMensagem.Text, null))
                textBoxMensagem.Clear();
        }

        private void chamarAtencao()
        {
            enviarMensagem(Textos.estachamandoatencao, new agsXMPP.Xml.Dom.Element("attention", null, NsAtencao));
        }

        private void carregarAnteriores()
        {
            Webservice.UploadWebservice busca = new Webservice.UploadWebservice();
            busca.BuscaConcluida += (s, e) =>
            {
                if (IsHandleCreated && !IsDisposed)
                    BeginInvoke(new Action(() => mostrarAnteriores(e)));
            };
            busca.buscarEvent(QuantidadeAnteriores, remoto);
        }

        private void escolherArquivo()
        {
            using (OpenFileDialog dialogo = new OpenFileDialog { Title = string.Format(Textos.Enviararquivopara, nome()) })
                if (dialogo.ShowDialog(this) == DialogResult.OK)
                    enviarArquivo(dialogo.FileName);
        }

        // Assinante: transferência direta sinalizada por XMPP; os demais: upload ao servidor de arquivos, cujo
        // endereço vai ao contato na conversa.
        private void enviarArquivo(string caminho)
        {
            if (assinante)
            {
                new TransferenciaArquivo.TransferenciaArquivo(conexao, contato, caminho, new FileInfo(caminho).Length.ToString());
                return;
            }
            Webservice.UploadWebservice envio = new Webservice.UploadWebservice();
            envio.myWebClient.UploadFileCompleted += (s, e) => depois(() =>
            {
                if (e.Error == null)
                    enviarMensagem(string.Format(Textos.estouenviandoarquivo, eu.Nome, Encoding.UTF8.GetString(e.Result).Trim()), null);
                else
                    textBoxConversa.AppendText(string.Format(Textos.errotransferenciaincompleta, e.Error.Message) + Environment.NewLine);
            });
            envio.sendfile(caminho, contato.Bare);
        }

        // Clique numa linha com o endereço de um arquivo enviado: baixa para Personal\MidaRio Downloads.
        private void textBoxConversa_MouseClick(object sender, MouseEventArgs e)
        {
            string t = textBoxConversa.Text;
            int c = Math.Min(textBoxConversa.GetCharIndexFromPosition(e.Location), t.Length);
            int ini = c == 0 ? 0 : t.LastIndexOf('\n', c - 1) + 1, fim = t.IndexOf('\n', c);
            Match m = Regex.Match(t.Substring(ini, (fim < 0 ? t.Length : fim) - ini), @"(\S+/files/\S+/([^/\s]+))\s*$");
            if (!m.Success)
                return;
            string nomeArquivo = Uri.UnescapeDataString(m.Groups[2].Value);
            Webservice.UploadWebservice baixa = new Webservice.UploadWebservice();
            baixa.myWebClient.DownloadFileCompleted += (s, a) => depois(() => textBoxConversa.AppendText((a.Error == null
                ? string.Format(Textos.transferenciacompleta, nomeArquivo) : string.Format(Textos.errotransferenciaincompleta, a.Error.Message)) + Environment.NewLine));
            baixa.DownloadFile(nomeArquivo, m.Groups[1].Value);
        }

        private void depois(Action acao)
        {
            if (IsHandleCreated && !IsDisposed)
                BeginInvoke(acao);
        }

        private void mostrarAnteriores(Webservice.BuscarMensagensEventArgs e)
        {
            if (e.history == null)
            {
                textBoxConversa.AppendText(e.error + Environment.NewLine);
                return;
            }
            foreach (Webservice.MessageObj m in e.history.messages)
            {
                Message msg = new Message { From = m.from, To = m.to, Body = m.body };
                msg.XDelay = new agsXMPP.protocol.x.Delay { Stamp = DateTime.Parse(m.when, CultureInfo.InvariantCulture) };
                NovaMensagemHistorico(msg);
            }
        }

        private bool enviarMensagem(string texto, agsXMPP.Xml.Dom.Element filho)
        {
            if (!conectado)
                return false;
            Message msg = new Message { Type = MessageType.chat, To = contato.Bare, Body = texto };
            if (filho != null)
                msg.AddChild(filho);
            conexao.Send(msg);
            mostrar(DateTime.Now, conexao.MyJID.Bare, texto, true);
            return true;
        }

        private void mostrar(DateTime data, string de, string texto, bool salvar)
        {
            string linha = "[" + data.ToString("dd/MM/yyyy HH:mm") + "]" + de + ": " + texto;
            textBoxConversa.AppendText(linha + Environment.NewLine);
            if (salvar && configuracoes.SalvarHistoricoLocal)
                historico.salvarMensagem(linha, contato.Bare, eu.Login);
        }

        public void Flash()
        {
            if (Form.ActiveForm != this)
                timerFlash.Start();
        }

        private void pararFlash()
        {
            timerFlash.Stop();
            Text = titulo();
        }

        public void NovaMensagem(Message msg)
        {
            if (msg.Body == null)
                return;
            mostrar(DateTime.Now, msg.From.Bare, msg.Body, true);
            if (Form.ActiveForm != this)
                new Sons().NovaMensagem();
        }

        public void NovaMensagemHistorico(Message msg)
        {
            if (msg.Body == null)
                return;
            mostrar(msg.XDelay != null ? msg.XDelay.Stamp.ToLocalTime() : DateTime.Now, msg.From.Bare, msg.Body, false);
        }

        public void atualizaPermissoes(Usuario usuario)
        {
            eu = usuario;
            buttonAtencao.Enabled = conectado && eu.ChamarAtencao;
            buttonArquivo.Enabled = conectado && eu.Transferencia;
        }

        public void atualizaUsuarioRemoto(Usuario usuario)
        {
            remoto = usuario;
            status = usuario.Status;
            if (!timerFlash.Enabled)
                Text = titulo();
            atualizaRotulo();
        }

        public Usuario getUsuarioRemoto()
        {
            return remoto;
        }

        public void setConectado(bool conectado)
        {
            this.conectado = conectado;
            buttonEnviar.Enabled = conectado;
            buttonAtencao.Enabled = conectado && eu.ChamarAtencao;
            buttonArquivo.Enabled = conectado && eu.Transferencia;
            atualizaRotulo();
        }

        private void atualizaRotulo()
        {
            string[] estados = { Textos.desconectado, Textos.disponivel, Textos.ocupado, Textos.ausente };
            string setor = remoto.Setor == null ? "" : " [" + remoto.Setor + " - " + remoto.Unidade + "]";
            labelContato.Text = conectado ? nome() + setor + " - " + (status >= 0 && status < 4 ? estados[status] : "") : Textos.naoconectado;
        }

        private void JanelaChat_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing && configuracoes.autoArquivar)
            {
                contatosDB.usuario = eu.Login;
                contatosDB.LoadFromFile();
                contatosDB.setNaoArquivada(contato.Bare, false);
            }
        }
    }
}
