using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using agsXMPP;
using agsXMPP.protocol.client;
using Microsoft.Win32;

namespace XMPPClienteRallevia
{
    public partial class JanelaPrincipal : Form
    {
        public delegate void OnMessageDelegate(object sender, agsXMPP.protocol.client.Message msg);
        public delegate void OnPresenceDelegate(object sender, Presence pres);

        [DllImport("user32.dll")]
        static extern bool FlashWindow(IntPtr hwnd, bool bInvert);

        private System.ComponentModel.IContainer components = null;

        private XmppClientConnection Conexao;
        private Jid jid;
        private Jid _usuarioJid;
        private Usuario _usuario;
        private Usuario ultimoContatoRecebido;
        private Dictionary<string, Usuario> usuarios = new Dictionary<string, Usuario>();
        private Dictionary<string, Jid> _usuariosJid = new Dictionary<string, Jid>();
        private Dictionary<string, JanelaChat> _janelasChat = new Dictionary<string, JanelaChat>();
        private static Dictionary<string, JanelaMUC> _janelasMUC = new Dictionary<string, JanelaMUC>();
        private Dictionary<string, TreeNode> nos_usuario = new Dictionary<string, TreeNode>();
        private Dictionary<string, TreeNode> nos_unidade = new Dictionary<string, TreeNode>();
        private Dictionary<string, TreeNode> nos_conferencias = new Dictionary<string, TreeNode>();
        private Dictionary<string, agsXMPP.protocol.extensions.bookmarks.Conference> conferencias = new Dictionary<string, agsXMPP.protocol.extensions.bookmarks.Conference>();
        private Dictionary<string, agsXMPP.protocol.iq.roster.RosterItem> usuariosRosterItem = new Dictionary<string, agsXMPP.protocol.iq.roster.RosterItem>();
        private Contatos.ContatosDB contatosDB;
        private Webservice.Webservice webservice;
        private Config configuracoes;
        private Mensagens.MensagemArmazenagem mensagemarmazenagem;
        private System.Net.WebProxy myproxy;
        private bool assinante;
        private bool carregado;
        private bool _desconectar;
        private bool _sair;
        private bool usuarioesenhainvalidos;
        // Stored unarchived conversations reopen on the first complete load after start.
        private bool exibirMensagensArmazenadas = true;
        private bool notifyIconPrimeiraVez;
        private string[] lastxml = new string[3];
        private int lastxmlindex;
        private int QuantidadeRosterItem;
        private int QuantidadeRosterItemProgressbar;
        // Explicitly online: the default enum value is not NONE.
        private ShowType StatusAntigo = ShowType.NONE;
        private TreeNode favoritos;
        private TreeNode no_favoritos;
        private TreeNode no_conferencias;

        public JanelaPrincipal()
        {
            configuracoes = Config.Instance;
            configuracoes.LoadFromFile();
            // The saved language must be the UI culture before the controls are built.
            if (!String.IsNullOrEmpty(configuracoes.Idioma))
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(configuracoes.Idioma);
            InitializeComponent();

            _usuario = new Usuario();
            contatosDB = Contatos.ContatosDB.Instance;
            webservice = Webservice.Webservice.Instance;
            mensagemarmazenagem = new Mensagens.MensagemArmazenagem();
            Conexao = new XmppClientConnection();

            agsXMPP.Factory.ElementFactory.AddElementType("acessoremoto", "elleto:acessoremoto", typeof(global::XMPPClienteRallevia.AcessoRemoto.AcessoRemotoPacket));
            agsXMPP.Factory.ElementFactory.AddElementType("informacaoremota", "agsoftware:informacaoremota", typeof(global::XMPPClienteRallevia.InformacaoRemota.InformacaoRemotaPacket));
            agsXMPP.Factory.ElementFactory.AddElementType("storage", "ag-software:storage", typeof(UsuarioPrivado));
            agsXMPP.Factory.ElementFactory.AddElementType("conferencia", "elleto:conferencia", typeof(global::XMPPClienteRallevia.Conferencia.ConferenciaPacket));
            agsXMPP.Factory.ElementFactory.AddElementType("transferenciaarquivo", "elleto:transferenciaarquivo", typeof(global::XMPPClienteRallevia.TransferenciaArquivo.TransferenciaArquivoPacket));
            agsXMPP.Factory.ElementFactory.AddElementType("mensagemrapida", "elleto:mensagemrapida", typeof(global::XMPPClienteRallevia.MensagemRapida.MensagemRapidaPacket));

            Conexao.OnLogin += Conexao_OnLogin;
            Conexao.OnLogin += Conexao_OnLoginPersonalizar;
            Conexao.OnClose += Conexao_OnClose;
            Conexao.OnRosterStart += Conexao_OnRosterStart;
            Conexao.OnRosterItem += Conexao_OnRosterItem;
            Conexao.OnRosterEnd += Conexao_OnRosterEnd;
            Conexao.OnMessage += Conexao_OnMessage;
            Conexao.OnPresence += Conexao_OnPresence;
            Conexao.OnIq += Conexao_OnIq;
            Conexao.OnError += Conexao_OnError;
            Conexao.OnSocketError += Conexao_OnSocketError;
            Conexao.OnAuthError += Conexao_OnAuthError;
            Conexao.OnStreamError += Conexao_OnStreamError;
            Conexao.OnReadXml += Conexao_OnReadXml;
            Conexao.OnWriteXml += Conexao_OnWriteXml;

            SystemEvents.SessionSwitch += SystemEvents_SessionSwitchChanged;
            SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;

            carregarConfig();
            // getImages and getLogo save into Documents\MidaRio, which nothing else creates.
            Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "MidaRio"));
            getImages();
            // Connecting waits for the window handle, because the connection's handlers marshal
            // to the UI thread through it.
            Shown += conectarAoIniciar;
        }

        private void conectarAoIniciar(object sender, EventArgs e)
        {
            if (configuracoes.ConectarAutomatico && configuracoes.Salvar
                && !String.IsNullOrEmpty(configuracoes.Usuario) && !String.IsNullOrEmpty(configuracoes.Senha))
            {
                Conectar();
            }
        }

        /// <summary>
        /// After login, a customer with its own branding gets its logo and colour from the web service.
        /// </summary>
        private void Conexao_OnLoginPersonalizar(object sender)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new ObjectHandler(Conexao_OnLoginPersonalizar), new object[] { sender });
                return;
            }
            string usuario = Conexao.MyJID.Bare;
            if (isPersonalizar(usuario))
            {
                getLogo(usuario);
                getBgColor(usuario);
            }
        }

        /// <summary>
        /// Applies the saved settings to the controls made by InitializeComponent.
        /// </summary>
        private void carregarConfig()
        {
            aplicarTema(configuracoes.Tema);
            checkBox1.Checked = configuracoes.Salvar;
            checkBox2.Checked = configuracoes.ConectarAutomatico;
            if (configuracoes.Salvar)
            {
                textBox1.Text = configuracoes.Usuario;
                textBox2.Text = configuracoes.Senha;
            }
            else if (Conexao != null && !String.IsNullOrEmpty(Conexao.Username))
            {
                // A rebuilt window (language change) reconnects with the login in use.
                textBox1.Text = Conexao.Username + "@" + Conexao.Server;
                textBox2.Text = Conexao.Password;
            }
            if (configuracoes.Servidores != null)
            {
                foreach (Servidor s in configuracoes.Servidores)
                {
                    comboBox1.Items.Add(s);
                    if (s.IP == configuracoes.Servidor)
                        comboBox1.SelectedItem = s;
                }
            }
            if (configuracoes.Personalizado)
            {
                // The customer's colour and logo saved by getBgColor and getLogo at the last login.
                if (!String.IsNullOrEmpty(configuracoes.BgColor))
                {
                    panel1.BackgroundImage = panel2.BackgroundImage = panelConectando.BackgroundImage = null;
                    panel1.BackColor = panel2.BackColor = panelConectando.BackColor = ColorTranslator.FromHtml(configuracoes.BgColor);
                }
                string logo = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "MidaRio", configuracoes.Logo ?? "");
                if (!String.IsNullOrEmpty(configuracoes.Logo) && File.Exists(logo))
                {
                    foreach (PictureBox pb in new[] { pictureBox2, pictureBox3, pictureBox7 })
                    {
                        pb.Image = Image.FromFile(logo);
                        pb.BackgroundImage = null;
                        pb.SizeMode = PictureBoxSizeMode.StretchImage;
                    }
                }
            }
            if (configuracoes.listaContatosExpandida)
                TreeView1.ExpandAll();
        }

        private void OK_Click(object sender, EventArgs e)
        {
            Servidor servidor = comboBox1.SelectedItem as Servidor;
            if (servidor != null)
            {
                configuracoes.Servidor = servidor.IP;
                configuracoes.Dominio = servidor.Dominio;
                configuracoes.Porta = servidor.Porta;
            }
            configuracoes.Salvar = checkBox1.Checked;
            configuracoes.ConectarAutomatico = checkBox2.Checked;
            if (configuracoes.Salvar)
            {
                configuracoes.Usuario = textBox1.Text.Trim();
                configuracoes.Senha = textBox2.Text;
            }
            else
            {
                configuracoes.Senha = "";
            }
            configuracoes.SaveToFile();

            // A login typed by the user starts a new own user; reconnects keep the current one.
            _usuario = new Usuario();
            label3.Visible = false;
            Conectar();
        }

        /// <summary>
        /// Opens the connection with the login in textBox1 (local part, or a bare JID whose domain
        /// is then used) and the password in textBox2, to the server and port of the settings.
        /// </summary>
        private void Conectar()
        {
            string login = textBox1.Text.Trim();
            getServer(login);

            string usuario = login;
            string dominio = configuracoes.Servidor;
            int arroba = login.IndexOf('@');
            if (arroba >= 0)
            {
                usuario = login.Substring(0, arroba);
                dominio = login.Substring(arroba + 1);
            }

            _desconectar = false;
            usuarioesenhainvalidos = false;
            panel4UsuarioeSenhaIncorretos.Visible = false;
            panel1.Visible = false;
            panel3.Visible = false;
            panelConectando.Visible = true;

            jid = new Jid(usuario + "@" + dominio);

            Conexao.Server = dominio;
            Conexao.ConnectServer = configuracoes.Servidor;
            Conexao.Port = configuracoes.Porta;
            Conexao.Username = usuario;
            Conexao.Password = textBox2.Text;
            Conexao.Resource = "ChatSeguro";
            try
            {
                Conexao.Open();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }
    }
}
