using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using agsXMPP;
using agsXMPP.protocol.client;
using agsXMPP.protocol.x.muc;
using agsXMPP.protocol.extensions.bookmarks;
using XMPPClienteRallevia.Conferencia;

namespace XMPPClienteRallevia
{
    /// <summary>
    /// Janela de uma sala de conferência (MUC) no serviço conference.servidor.example: entra com o nome do
    /// usuário como apelido, mostra mensagens e participantes e guarda a sala nos bookmarks (autojoin).
    /// </summary>
    class JanelaMUC : Form
    {
        private const string servico = "conference.servidor.example";

        private XmppClientConnection conexao;
        private Jid sala;
        private string nome, apelido;
        private bool dentro, conectado = true, fixa, somenteSair;
        private List<Jid> convidados = new List<Jid>();

        private TextBox mensagens, texto;
        private ListBox ocupantes;
        private Label estado;

        public event EventHandler<ConferenceRemovedEventArgs> ConferenceRemoved;

        // Sala que um ConferenciaPacket recebido indica.
        public JanelaMUC(XmppClientConnection conexao, Jid meuJid, agsXMPP.protocol.client.Message msg)
        {
            ConferenciaPacket pacote = msg.SelectSingleElement(typeof(ConferenciaPacket)) as ConferenciaPacket;
            if (pacote == null || String.IsNullOrEmpty(pacote.Sala))
            {
                Dispose();
                return;
            }
            iniciar(conexao, meuJid, pacote.Sala, pacote.Nome ?? pacote.Sala, meuJid.User, false);
            Show();
        }

        public JanelaMUC(XmppClientConnection conexao, Jid meuJid, Jid sala, Dictionary<string, Usuario> usuarios, string nome, Usuario usuario)
        {
            iniciar(conexao, meuJid, sala, nome, usuario.Nome ?? meuJid.User, usuario.JanelaFixa);
            Show();
        }

        // Nova conferência: pede o nome e os contatos, cria a sala e os convida; cancelada, a janela se descarta.
        public JanelaMUC(XmppClientConnection conexao, Jid meuJid, Dictionary<string, Usuario> usuarios, Dictionary<string, Jid> usuariosJid, Usuario usuario)
        {
            Form dialogo = new Form { Name = "novaConferencia", Text = Textos.confirmarconferencia, Width = 320, Height = 400, StartPosition = FormStartPosition.CenterScreen, MinimizeBox = false, MaximizeBox = false };
            TextBox campoNome = new TextBox { Dock = DockStyle.Top };
            CheckedListBox lista = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true, Sorted = false };
            FlowLayoutPanel botoes = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 35, FlowDirection = FlowDirection.RightToLeft };
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            Button cancelar = new Button { Text = Textos.Cancelar, DialogResult = DialogResult.Cancel };
            botoes.Controls.Add(cancelar);
            botoes.Controls.Add(ok);
            dialogo.Controls.Add(lista);
            dialogo.Controls.Add(botoes);
            dialogo.Controls.Add(campoNome);
            dialogo.Controls.Add(new Label { Text = Textos.Nome, Dock = DockStyle.Top, Height = 20 });
            dialogo.AcceptButton = ok;
            dialogo.CancelButton = cancelar;

            List<Jid> jids = new List<Jid>();
            foreach (KeyValuePair<string, Jid> contato in usuariosJid)
            {
                if (contato.Key == meuJid.Bare)
                    continue;
                Usuario u;
                lista.Items.Add(usuarios.TryGetValue(contato.Key, out u) && u.Nome != null ? u.Nome + " <" + contato.Key + ">" : contato.Key);
                jids.Add(contato.Value);
            }

            string nomeSala = dialogo.ShowDialog() == DialogResult.OK ? campoNome.Text.Trim() : "";
            dialogo.Dispose();
            if (nomeSala == "")
            {
                Dispose();
                return;
            }
            foreach (int i in lista.CheckedIndices)
                convidados.Add(jids[i]);
            iniciar(conexao, meuJid, noDaSala(nomeSala) + "@" + servico, nomeSala, usuario.Nome ?? meuJid.User, usuario.JanelaFixa);
        }

        public bool suspendComputer { set { if (value) somenteSair = true; } }

        // Limpa pelo "Desconectar": o fechamento que segue só sai da sala.
        public bool janelaFixa { set { fixa = value; if (!value) somenteSair = true; } }

        public void notificar(agsXMPP.protocol.client.Message msg)
        {
            if (msg.Body != null)
                linha(msg, msg.Body);
        }

        public void setConectado(bool conectado)
        {
            estado.Text = conectado ? Textos.online : Textos.naoconectado;
            if (conectado && !this.conectado)
            {
                dentro = false;
                ocupantes.Items.Clear();
                new MucManager(conexao).JoinRoom(sala, apelido);
            }
            this.conectado = conectado;
        }

        public string getConferenceName()
        {
            return sala == null ? null : nome;
        }

        public string getConferenceJid()
        {
            return sala == null ? null : sala.Bare;
        }

        private static string noDaSala(string nomeSala)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in nomeSala.Normalize(NormalizationForm.FormD).ToLowerInvariant())
                if ((c >= 'a' && c <= 'z') || (c >= '0' && c <= '9'))
                    sb.Append(c);
            return sb.Append('-').Append(DateTime.Now.ToString("yyMMddHHmmssfff")).ToString();
        }

        private void iniciar(XmppClientConnection conexao, Jid meuJid, Jid sala, string nome, string apelido, bool fixa)
        {
            this.conexao = conexao;
            this.sala = new Jid(sala.Bare);
            this.nome = nome;
            this.apelido = apelido;
            this.fixa = fixa;

            Name = this.sala.Bare;
            Text = nome + " - " + Textos.conference;
            Width = 560;
            Height = 420;
            mensagens = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
            ocupantes = new ListBox { Dock = DockStyle.Right, Width = 150 };
            estado = new Label { Dock = DockStyle.Top, Height = 20, Text = Textos.online };
            texto = new TextBox { Dock = DockStyle.Fill };
            Button enviar = new Button { Text = Textos.Enviar, Dock = DockStyle.Right };
            Panel baixo = new Panel { Dock = DockStyle.Bottom, Height = 28 };
            baixo.Controls.Add(texto);
            baixo.Controls.Add(enviar);
            Controls.Add(mensagens);
            Controls.Add(ocupantes);
            Controls.Add(estado);
            Controls.Add(baixo);
            AcceptButton = enviar;
            enviar.Click += enviar_Click;
            FormClosing += JanelaMUC_FormClosing;
            FormClosed += JanelaMUC_FormClosed;

            // O handle existe antes das respostas do servidor, que chegam pela thread da conexão.
            CreateHandle();
            conexao.OnMessage += Conexao_OnMessage;
            conexao.OnPresence += Conexao_OnPresence;
            new MucManager(conexao).JoinRoom(this.sala, apelido);
        }

        private void invocar(MethodInvoker acao)
        {
            try
            {
                if (!IsDisposed)
                    BeginInvoke(acao);
            }
            catch (InvalidOperationException) { }
        }

        private void linha(agsXMPP.protocol.client.Message msg, string texto)
        {
            DateTime hora = msg != null && msg.XDelay != null ? msg.XDelay.Stamp.ToLocalTime() : DateTime.Now;
            mensagens.AppendText("[" + hora.ToString("HH:mm") + "] " + texto + Environment.NewLine);
        }

        private void Conexao_OnMessage(object sender, agsXMPP.protocol.client.Message msg)
        {
            if (msg.From != null && msg.From.Bare == sala.Bare && msg.Type == MessageType.groupchat && msg.Body != null)
                invocar(() => linha(msg, (msg.From.Resource ?? nome) + ": " + msg.Body));
        }

        private void Conexao_OnPresence(object sender, Presence pres)
        {
            if (pres.From == null || pres.From.Bare != sala.Bare || pres.From.Resource == null)
                return;
            invocar(() =>
            {
                string nick = pres.From.Resource;
                if (pres.Type == PresenceType.error)
                {
                    linha(null, pres.ToString());
                }
                else if (pres.Type == PresenceType.unavailable)
                {
                    if (ocupantes.Items.Contains(nick))
                    {
                        ocupantes.Items.Remove(nick);
                        linha(null, nick + ": " + Textos.saiuconferencia);
                    }
                }
                else if (pres.Type == PresenceType.available)
                {
                    if (!ocupantes.Items.Contains(nick))
                    {
                        ocupantes.Items.Add(nick);
                        linha(null, nick + ": " + Textos.entrouconferencia);
                    }
                    if (nick == apelido && !dentro)
                        entrou(pres.SelectSingleElement(typeof(User)) as User);
                }
            });
        }

        // Presença própria: a sala existe; destrava a recém-criada, convida e guarda o bookmark.
        private void entrou(User user)
        {
            dentro = true;
            MucManager muc = new MucManager(conexao);
            if (user != null && user.HasStatus(201))
                muc.AcceptDefaultConfiguration(sala);
            foreach (Jid convidado in convidados)
                muc.Invite(convidado, sala, nome, String.Format(Textos.convidandoconferencia, apelido, nome));
            convidados.Clear();
            alterarBookmark(true);
        }

        private void alterarBookmark(bool adicionar)
        {
            Jid salaBookmark = sala;
            string nomeBookmark = nome, nick = apelido;
            new BookmarkManager(conexao).RequestBookmarks((s, iq, d) =>
            {
                if (iq.Type != IqType.result)
                    return;
                Storage storage = iq.Query == null ? null : iq.Query.SelectSingleElement(typeof(Storage)) as Storage;
                List<Conference> lista = new List<Conference>();
                bool existe = false;
                if (storage != null)
                {
                    foreach (Conference c in storage.GetConferences())
                    {
                        bool esta = c.Jid != null && c.Jid.Bare == salaBookmark.Bare;
                        existe |= esta;
                        if (!esta || adicionar)
                            lista.Add(c);
                    }
                }
                if (existe == adicionar)
                    return;
                if (adicionar)
                    lista.Add(new Conference(salaBookmark, nomeBookmark, nick, true));
                new BookmarkManager(conexao).StoreBookmarks(lista.ToArray());
            });
        }

        private void enviar_Click(object sender, EventArgs e)
        {
            if (texto.Text.Trim() == "")
                return;
            agsXMPP.protocol.client.Message msg = new agsXMPP.protocol.client.Message();
            msg.To = sala;
            msg.Type = MessageType.groupchat;
            msg.Body = texto.Text;
            conexao.Send(msg);
            texto.Clear();
        }

        private void JanelaMUC_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (fixa && !somenteSair)
            {
                e.Cancel = true;
                WindowState = FormWindowState.Minimized;
            }
        }

        private void JanelaMUC_FormClosed(object sender, FormClosedEventArgs e)
        {
            conexao.OnMessage -= Conexao_OnMessage;
            conexao.OnPresence -= Conexao_OnPresence;
            new MucManager(conexao).LeaveRoom(sala, apelido);
            if (somenteSair)
                return;
            alterarBookmark(false);
            if (ConferenceRemoved != null)
                ConferenceRemoved(this, new ConferenceRemovedEventArgs { conferenceJid = sala.Bare });
        }
    }
}
