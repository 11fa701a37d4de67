using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace XMPPClienteRallevia.Tests
{
    public class ListaTeste
    {
        const string Bruno = "bruno@xmpp.messaging.example", Carla = "carla@xmpp.messaging.example";

        static TreeNode NoFora(JanelaPrincipal j, string login)
        {
            return Ajuda.Campo<TreeView>(j, "TreeView1").Nodes.Find(login, true).FirstOrDefault(n => n.Parent == null || n.Parent.Name != "Favoritos");
        }

        static TreeNode Favoritos(JanelaPrincipal j)
        {
            return Ajuda.Campo<TreeView>(j, "TreeView1").Nodes["Favoritos"];
        }

        static JanelaPrincipal Carregada(string login, string senha)
        {
            JanelaPrincipal j = Ajuda.Logar(login, senha);
            Assert.True(Ajuda.Esperar(() => Ajuda.Campo<bool>(j, "carregado") && NoFora(j, Bruno) != null), "lista carregada");
            // Outra busca da lista pedida no login ainda pode chegar e refazer os nós com o roster de então.
            Ajuda.Esperar(() => false, 2000);
            return j;
        }

        static void Clicar(JanelaPrincipal j, string item)
        {
            Ajuda.Chamar(j, item + "ToolStripMenuItem_Click", j, EventArgs.Empty);
        }

        // Espera o roster push do servidor, para não fechar a conexão com ele a caminho.
        static void ClicarEsperarPush(JanelaPrincipal j, string item, string quem)
        {
            bool push = false;
            Ajuda.Campo<agsXMPP.XmppClientConnection>(j, "Conexao").OnRosterItem += (s, i) => push |= i.Jid.Bare == quem;
            Clicar(j, item);
            Assert.True(Ajuda.Esperar(() => push), "roster push");
            Application.DoEvents(); // o tratamento do push pela janela, posto na fila antes do aviso acima
        }

        [Fact]
        public void BuscaSemAcentoEMaiusculasPreencheALista()
        {
            JanelaPrincipal j = Carregada("ana", "ana123");
            try
            {
                ListView lista = Ajuda.Campo<ListView>(j, "listView1");
                Ajuda.Campo<TextBox>(j, "textBoxBusca").Text = "CAO";
                Assert.True(lista.Visible && !Ajuda.Campo<TreeView>(j, "TreeView1").Visible);
                Assert.Equal(new[] { "ana@xmpp.messaging.example", Bruno }, lista.Items.Cast<ListViewItem>().Select(i => i.Name).OrderBy(n => n));
                Assert.Equal("Administração", lista.Items[0].Text);
                Ajuda.Chamar(j, "label_xbusca_Click", j, EventArgs.Empty);
                Assert.True(Ajuda.Campo<TreeView>(j, "TreeView1").Visible && !lista.Visible && !Ajuda.Campo<Label>(j, "label_xbusca").Visible);
            }
            finally { Ajuda.Fechar(j); }
        }

        [Fact]
        public void FavoritoFicaNoServidorESaiAoRemover()
        {
            JanelaPrincipal j = Carregada("ana", "ana123");
            try
            {
                Assert.Null(Favoritos(j).Nodes[Carla]);
                Ajuda.Campo<TreeView>(j, "TreeView1").SelectedNode = NoFora(j, Carla);
                ClicarEsperarPush(j, "adicionarFavoritos", Carla);
                Assert.NotNull(Favoritos(j).Nodes[Carla]);
            }
            finally { Ajuda.Fechar(j); }
            j = Carregada("ana", "ana123");
            try
            {
                Assert.True(Ajuda.Esperar(() => Favoritos(j).Nodes[Carla] != null), "favorito depois do novo login");
                Ajuda.Campo<TreeView>(j, "TreeView1").SelectedNode = NoFora(j, Carla);
                ClicarEsperarPush(j, "removerFavoritos", Carla);
                Assert.Null(Favoritos(j).Nodes[Carla]);
                Clicar(j, "unidade"); // a árvore refeita segue o roster atual
                Assert.Null(Favoritos(j).Nodes[Carla]);
            }
            finally { Ajuda.Fechar(j); }
            j = Carregada("ana", "ana123");
            try { Assert.Null(Favoritos(j).Nodes[Carla]); }
            finally { Ajuda.Fechar(j); }
        }

        [Fact]
        public void SetorEUnidadePoeOSetorEntreUnidadeEUsuario()
        {
            JanelaPrincipal j = Carregada("ana", "ana123");
            try
            {
                Clicar(j, "setorEUnidade");
                TreeNode b = NoFora(j, Bruno);
                Assert.Equal("Compras", b.Parent.Name);
                Assert.Equal("Administração", b.Parent.Parent.Name);
                Assert.Equal("Bruno Lima", b.Text);
                Clicar(j, "unidade");
                b = NoFora(j, Bruno);
                Assert.Equal("Administração", b.Parent.Name);
                Assert.Equal("Compras - Bruno Lima", b.Text);
            }
            finally
            {
                Config.Instance.OrdenarListaContatos = 0;
                Ajuda.Fechar(j);
            }
        }

        [Fact]
        public void InformacoesMostramOsVcards()
        {
            JanelaPrincipal j = Carregada("ana", "ana123");
            try
            {
                Ajuda.Campo<TreeView>(j, "TreeView1").SelectedNode = NoFora(j, Bruno);
                Clicar(j, "informaçõesDoUsuário");
                Clicar(j, "minhasInformações");
                Func<string, Form> janela = t => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Informações de " + t);
                Assert.True(Ajuda.Esperar(() => janela("Bruno Lima") != null && janela("Ana Souza") != null), "títulos com os nomes");
                string[] bruno = janela("Bruno Lima").Controls[0].Controls.OfType<TextBox>().Select(t => t.Text).ToArray();
                Assert.Equal(new[] { "Bruno Lima", "Administração", "Compras", "1133331002", "11987650002", "Avenida Central 250", "São Paulo", "SP", "01310-100", "Brasil" }, bruno);
                Assert.Equal("Rua das Flores 100", janela("Ana Souza").Controls[0].Controls.OfType<TextBox>().ElementAt(5).Text);
                janela("Bruno Lima").Close();
                janela("Ana Souza").Close();
            }
            finally { Ajuda.Fechar(j); }
        }
    }
}
