using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using agsXMPP;
using agsXMPP.protocol.client;
using Message = agsXMPP.protocol.client.Message;
using Xunit;

namespace XMPPClienteRallevia.Tests
{
    public class ChatTeste
    {
        internal const string Ana = "ana@xmpp.messaging.example", Bruno = "bruno@xmpp.messaging.example", Carla = "carla@xmpp.messaging.example";

        /// <summary>Duplo clique no contato da árvore, como o usuário.</summary>
        internal static JanelaChat Abrir(JanelaPrincipal jp, string contato)
        {
            TreeView arvore = Ajuda.Campo<TreeView>(jp, "TreeView1");
            Assert.True(Ajuda.Esperar(() => Ajuda.Campo<bool>(jp, "carregado") && arvore.Nodes.Find(contato, true).Any()), "contato na árvore");
            arvore.SelectedNode = arvore.Nodes.Find(contato, true).First(n => n.Level > 0);
            Ajuda.Chamar(jp, "TreeView1_NodeMouseDoubleClick", arvore, null);
            return jp.janelasChat[contato];
        }

        static void Digitar(JanelaChat janela, string texto)
        {
            Ajuda.Campo<TextBox>(janela, "textBoxMensagem").Text = texto;
            Ajuda.Chamar(janela, "textBoxMensagem_KeyDown", null, new KeyEventArgs(Keys.Enter));
        }

        internal static string Conversa(JanelaPrincipal jp, string contato)
        {
            JanelaChat j;
            return jp.janelasChat.TryGetValue(contato, out j) && !j.IsDisposed ? Ajuda.Campo<TextBox>(j, "textBoxConversa").Text : "";
        }

        internal static void Fechar(params JanelaPrincipal[] jps)
        {
            foreach (JanelaPrincipal jp in jps.Where(j => j != null))
            {
                foreach (JanelaChat j in jp.janelasChat.Values.ToList())
                    j.Dispose();
                Ajuda.Fechar(jp);
            }
        }

        [Fact]
        public void MensagensVaoEVoltamEntreDuasSessoes()
        {
            Config.Instance.SalvarHistoricoLocal = true;
            JanelaPrincipal ana = null, bruno = null;
            try
            {
                ana = Ajuda.Logar("ana", "ana123");
                bruno = Ajuda.Logar("bruno", "bruno123");
                JanelaChat ja = Abrir(ana, Bruno);
                Digitar(ja, "oi Bruno");
                Digitar(ja, "chegou o pedido?");
                Assert.True(Ajuda.Esperar(() => Conversa(bruno, Ana).Contains("chegou o pedido?")), "linhas no bruno");
                JanelaChat jb = bruno.janelasChat[Ana];
                Assert.Contains("]" + Ana + ": oi Bruno", Conversa(bruno, Ana));
                Digitar(jb, "chegou sim");
                Assert.True(Ajuda.Esperar(() => Conversa(ana, Bruno).Contains("]" + Bruno + ": chegou sim")), "resposta na ana");
                string arquivo = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\ChatSeguro Historicos\\" + Ana + " - " + Bruno + ".txt";
                string[] linhas = File.ReadAllLines(arquivo);
                Assert.Contains(linhas, l => l.EndsWith(Ana + ": chegou o pedido?"));
                Assert.Contains(linhas, l => l.EndsWith(Bruno + ": chegou sim"));
            }
            finally
            {
                Config.Instance.SalvarHistoricoLocal = false;
                Fechar(ana, bruno);
            }
        }

        [Fact]
        public void AtencaoSoBalancaAJanelaQuandoNaoIgnorada()
        {
            JanelaPrincipal ana = null, bruno = null;
            try
            {
                ana = Ajuda.Logar("ana", "ana123");
                bruno = Ajuda.Logar("bruno", "bruno123");
                JanelaChat ja = Abrir(ana, Bruno);
                Digitar(ja, "um momento");
                Assert.True(Ajuda.Esperar(() => Conversa(bruno, Ana).Contains("um momento")));
                int movimentos = 0;
                bruno.janelasChat[Ana].Move += (s, e) => movimentos++;
                Button atencao = Ajuda.Campo<Button>(ja, "buttonAtencao");
                atencao.PerformClick();
                Assert.True(Ajuda.Esperar(() => movimentos > 0), "balançou");
                Assert.Contains(Ana + ": " + Textos.estachamandoatencao, Conversa(bruno, Ana));

                Config.Instance.ignorarAtencao = true;
                movimentos = 0;
                atencao.PerformClick();
                Assert.True(Ajuda.Esperar(() => Conversa(bruno, Ana).Split('\n').Count(l => l.Contains(Textos.estachamandoatencao)) == 2));
                Ajuda.Esperar(() => false, 500);
                Assert.Equal(0, movimentos);
            }
            finally
            {
                Config.Instance.ignorarAtencao = false;
                Fechar(ana, bruno);
            }
        }

        [Fact]
        public void OsQuatroBotoesCabemNaJanelaEmCadaIdioma()
        {
            CultureInfo antes = Thread.CurrentThread.CurrentUICulture;
            JanelaPrincipal ana = null;
            try
            {
                foreach (string idioma in new[] { "portuguese", "english", "español", "italiano" })
                {
                    // O idioma escolhido na tela de login vale para a janela do próximo login.
                    JanelaPrincipal inicio = Ajuda.Abrir();
                    Ajuda.Campo<ToolStripMenuItem>(inicio, idioma + "ToolStripMenuItem").PerformClick();
                    inicio.Dispose();
                    ana = Ajuda.Logar("ana", "ana123");
                    JanelaChat janela = Abrir(ana, Bruno);
                    Application.DoEvents();
                    foreach (Control botao in janela.painelBotoes.Controls)
                        Assert.True(janela.ClientRectangle.Contains(janela.RectangleToClient(botao.RectangleToScreen(botao.ClientRectangle))), idioma + ": " + botao.Text);
                    Fechar(ana);
                    ana = null;
                }
            }
            finally
            {
                Config.Instance.Idioma = null;
                Config.Instance.SaveToFile();
                Thread.CurrentThread.CurrentUICulture = antes;
                Fechar(ana);
            }
        }

        [Fact]
        public void ConversaFechadaEArquivadaNaoReabreNoLogin()
        {
            Config.Instance.autoArquivar = true;
            JanelaPrincipal ana = null, denovo = null;
            try
            {
                ana = Ajuda.Logar("ana", "ana123");
                Abrir(ana, Bruno);
                Abrir(ana, Carla).Close();
                Fechar(ana);
                ana = null;
                denovo = Ajuda.Logar("ana", "ana123");
                Assert.True(Ajuda.Esperar(() => denovo.janelasChat.ContainsKey(Bruno)), "conversa não arquivada reaberta");
                Assert.False(denovo.janelasChat.ContainsKey(Carla));
            }
            finally
            {
                Fechar(ana, denovo);
            }
        }

        [Fact]
        public void ArquivoDeContatosIlegivelFicaGuardadoEAListaComecaVazia()
        {
            Contatos.ContatosDB db = Contatos.ContatosDB.Instance;
            string arquivo = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ChatSeguro", "Contacts_ilegivel.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(arquivo));
            File.WriteAllText(arquivo, "<ArrayOfContato><Contato><Jid>" + Bruno + "</Jid></Contato>x");
            string usuario = db.usuario;
            System.Windows.Forms.Timer respostas = Ajuda.Responder(DialogResult.OK);
            try
            {
                db.usuario = "ilegivel";
                db.contatos = null;
                Assert.False(db.hasContato(Bruno));
                Assert.Contains(Bruno, File.ReadAllText(arquivo + ".bak"));
            }
            finally
            {
                respostas.Stop();
                db.usuario = usuario;
                db.contatos = null;
            }
        }

        [Fact]
        public void ConversaFechadaDeQuemNaoEstaNaListaNaoQuebraAReabertura()
        {
            const string Notificacao = "notification@servidor.example";
            JanelaPrincipal ana = Ajuda.Logar("ana", "ana123");
            XmppClientConnection outro = Ajuda.Sessao("notification", "teste", "servidor.example");
            try
            {
                outro.Open();
                Assert.True(Ajuda.Esperar(() => outro.Authenticated));
                outro.Send(new Message { Type = MessageType.chat, To = Ana, Body = "aviso" });
                Assert.True(Ajuda.Esperar(() => ana.janelasChat.ContainsKey(Notificacao)));
                ana.janelasChat[Notificacao].Dispose();
                // Reabrir as conversas não arquivadas passa por ela sem erro, e ela não volta sem cadastro.
                Ajuda.Chamar(ana, "abrirJanelaChatNaoArquivada", Notificacao);
                Assert.True(ana.janelasChat[Notificacao].IsDisposed);
            }
            finally
            {
                outro.Close();
                Fechar(ana);
            }
        }

        [Fact]
        public void CopiaDaPropriaMensagemVaiParaAJanelaDoDestinatario()
        {
            JanelaPrincipal ana = null;
            XmppClientConnection outra = Ajuda.Sessao("ana", "celular");
            try
            {
                ana = Ajuda.Logar("ana", "ana123");
                bool logado = false;
                outra.OnLogin += s => logado = true;
                outra.Open();
                Assert.True(Ajuda.Esperar(() => logado));
                outra.Send(new Message { Type = MessageType.chat, To = Carla, Body = "enviada do celular" });
                Assert.True(Ajuda.Esperar(() => Conversa(ana, Carla).Contains("]" + Ana + ": enviada do celular")));
                Assert.False(ana.janelasChat.ContainsKey(Ana));
            }
            finally
            {
                outra.Close();
                Fechar(ana);
            }
        }
    }
}
