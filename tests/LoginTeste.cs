using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using XMPPClienteRallevia.Webservice;
using Xunit;

namespace XMPPClienteRallevia.Tests
{
    public class LoginTeste
    {
        static TreeNode No(TreeView arvore, string login)
        {
            return arvore.Nodes.Find(login, true).FirstOrDefault();
        }

        [Fact]
        public void LoginPreencheAArvoreComOsUsuariosDoArquivo()
        {
            JanelaPrincipal janela = Ajuda.Logar("ana", "ana123");
            try
            {
                TreeView arvore = Ajuda.Campo<TreeView>(janela, "TreeView1");
                Assert.True(Ajuda.Esperar(() => No(arvore, "carla@xmpp.messaging.example") != null));
                TreeNode bruno = No(arvore, "bruno@xmpp.messaging.example");
                Assert.EndsWith("Bruno Lima", bruno.Text);
                Assert.Contains(arvore.Nodes.Cast<TreeNode>(), n => n.Name == "Administração" && n.Nodes.ContainsKey(bruno.Name));
                Assert.Equal("Ana Souza", Ajuda.Campo<Label>(janela, "label5").Text);
                Assert.Equal("ana@xmpp.messaging.example", Ajuda.Campo<Label>(janela, "label6").Text);
            }
            finally
            {
                Ajuda.Fechar(janela);
            }
        }

        [Fact]
        public void SenhaErradaMostraOPainelENaoReconecta()
        {
            JanelaPrincipal janela = Ajuda.Logar("ana", "errada", false);
            try
            {
                Assert.True(Ajuda.Esperar(() => Ajuda.Campo<Panel>(janela, "panel4UsuarioeSenhaIncorretos").Visible));
                Assert.True(Ajuda.Campo<Panel>(janela, "panel1").Visible);
                Assert.False(Ajuda.Campo<Timer>(janela, "ConexaoTimer").Enabled);
            }
            finally
            {
                Ajuda.Fechar(janela);
            }
        }

        [Fact]
        public void ConexaoPerdidaIniciaAReconexao()
        {
            JanelaPrincipal janela = Ajuda.Logar("bruno", "bruno123");
            try
            {
                // O servidor fecha o stream como quando é parado.
                Ajuda.Campo<agsXMPP.XmppClientConnection>(janela, "Conexao").SocketDisconnect();
                Assert.True(Ajuda.Esperar(() => Ajuda.Campo<Timer>(janela, "ConexaoTimer").Enabled));
                Assert.Equal("Não conectado! Reconectando...", Ajuda.Campo<Label>(janela, "label3").Text);
                Assert.True(Ajuda.Esperar(() => Ajuda.Campo<Panel>(janela, "panel3").Visible, 20000));
            }
            finally
            {
                Ajuda.Fechar(janela);
            }
        }

        [Fact]
        public void UsuarioRetiradoDaListaDoWebserviceSaiDaArvore()
        {
            JanelaPrincipal janela = Ajuda.Logar("ana", "ana123");
            try
            {
                TreeView arvore = Ajuda.Campo<TreeView>(janela, "TreeView1");
                Assert.True(Ajuda.Esperar(() => Ajuda.Campo<bool>(janela, "carregado") && No(arvore, "carla@xmpp.messaging.example") != null), "carla na árvore");
                // Outra busca da lista já pedida no login ainda pode chegar; a lista sem carla vem por último.
                Ajuda.Esperar(() => false, 2000);
                UserInfoObj eu = new UserInfoObj { jid = "ana@xmpp.messaging.example", nome = "Ana Souza", unidade = "Administração", setor = "Financeiro" };
                UserInfoObj bruno = new UserInfoObj { jid = "bruno@xmpp.messaging.example", nome = "Bruno Lima", unidade = "Administração", setor = "Compras" };
                BuscarVcardsEventArgs lista = new BuscarVcardsEventArgs { vcardsList = new VcardsList { vcards = new List<UserInfoObj> { eu, bruno } } };
                Ajuda.Chamar(janela, "onVcardsConcluida", null, lista);
                Assert.True(Ajuda.Esperar(() => No(arvore, "carla@xmpp.messaging.example") == null), "carla fora da árvore");
                Assert.NotNull(No(arvore, "bruno@xmpp.messaging.example"));
            }
            finally
            {
                Ajuda.Fechar(janela);
            }
        }
    }
}
