using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using agsXMPP;
using agsXMPP.protocol.client;
using Xunit;
using Message = agsXMPP.protocol.client.Message;

namespace XMPPClienteRallevia.Tests
{
    public class MensagemGlobalTeste
    {
        const string Bruno = "bruno@xmpp.messaging.example";

        static XmppClientConnection Conectar(string usuario, string dominio, ConcurrentQueue<Message> recebidas)
        {
            XmppClientConnection c = Ajuda.Sessao(usuario, "teste", dominio);
            c.OnLogin += s => c.SendMyPresence();
            c.OnMessage += (s, m) => recebidas.Enqueue(m);
            c.Open();
            Assert.True(Ajuda.Esperar(() => c.Authenticated));
            return c;
        }

        static T Janela<T>() where T : Form
        {
            return Application.OpenForms.OfType<T>().LastOrDefault();
        }

        static JanelaEnviarMensagemRapida AbrirEnvio(JanelaPrincipal ana)
        {
            ToolStripMenuItem item = Ajuda.Campo<ToolStripMenuItem>(ana, "enviarMensagemParaTodosToolStripMenuItem");
            Assert.True(Ajuda.Esperar(() => item.Enabled));
            item.PerformClick();
            Application.DoEvents();
            return Janela<JanelaEnviarMensagemRapida>();
        }

        [Fact]
        public void EnvioParaUmaUnidadeChegaSoAosUsuariosDela()
        {
            Config.Instance.ignorarAvisoMensagemGlobal = false;
            var daCarla = new ConcurrentQueue<Message>();
            XmppClientConnection carla = Conectar("carla", "xmpp.messaging.example", daCarla);
            JanelaPrincipal bruno = Ajuda.Logar("bruno", "bruno123");
            JanelaPrincipal ana = Ajuda.Logar("ana", "ana123");
            var vistas = new List<string>();
            Timer respostas = Ajuda.Responder(DialogResult.Yes, vistas);
            try
            {
                JanelaEnviarMensagemRapida envio = AbrirEnvio(ana);
                JanelaMensagemRapidaAtencao aviso = Janela<JanelaMensagemRapidaAtencao>();
                Assert.NotNull(aviso);
                Ajuda.Campo<CheckBox>(aviso, "checkBoxIgnorar").Checked = true;
                Ajuda.Campo<Button>(aviso, "buttonOk").PerformClick();
                Assert.True(Config.Instance.ignorarAvisoMensagemGlobal);

                Ajuda.Campo<RichTextBox>(envio, "richTextBox1").Text = "";
                Ajuda.Campo<Button>(envio, "button4").PerformClick();
                Assert.Equal(new[] { Textos.mensagemembranco }, vistas);

                Ajuda.Campo<ComboBox>(envio, "comboBox1").SelectedItem = "Unidades";
                ListBox unidades = Ajuda.Campo<ListBox>(envio, "listBoxUnidades");
                unidades.SelectedItem = unidades.Items.Cast<UsuarioItem>().First(i => i.Nome == "Administração");
                Ajuda.Campo<Button>(envio, "button1").PerformClick();
                Ajuda.Campo<RichTextBox>(envio, "richTextBox1").Text = "teste";
                Ajuda.Campo<Button>(envio, "button4").PerformClick();
                Assert.Equal(new[] { Textos.mensagemembranco, Textos.confirmaoenvio, Textos.mensagemenviada }, vistas);
                Assert.True(envio.IsDisposed);

                Assert.True(Ajuda.Esperar(() => ChatTeste.Conversa(bruno, ChatTeste.Ana).Contains("MSG Global: teste")));
                Ajuda.Esperar(() => false, 1000);
                Assert.DoesNotContain(daCarla, x => x.Body != null && x.XDelay == null); // mensagens offline de outros testes chegam com delay

                // O aviso marcado não volta na próxima abertura.
                int avisos = Application.OpenForms.OfType<JanelaMensagemRapidaAtencao>().Count();
                AbrirEnvio(ana).Close();
                Assert.Equal(avisos, Application.OpenForms.OfType<JanelaMensagemRapidaAtencao>().Count());
            }
            finally
            {
                respostas.Stop();
                carla.Close();
                ChatTeste.Fechar(bruno, ana);
            }
        }

        [Fact]
        public void AlertaRecebidoAbreJanelaComONomeDoRemetente()
        {
            Config.Instance.ignorarAvisoMensagemGlobal = true;
            JanelaPrincipal ana = Ajuda.Logar("ana", "ana123");
            JanelaPrincipal bruno = Ajuda.Logar("bruno", "bruno123");
            Timer respostas = Ajuda.Responder(DialogResult.Yes);
            try
            {
                JanelaEnviarMensagemRapida envio = AbrirEnvio(ana);
                ListBox usuarios = Ajuda.Campo<ListBox>(envio, "listBoxUsuarios");
                usuarios.SelectedItem = usuarios.Items.Cast<UsuarioItem>().First(i => (string)i.jid == Bruno);
                Ajuda.Campo<Button>(envio, "button1").PerformClick();
                Ajuda.Campo<CheckBox>(envio, "checkboxalerta").Checked = true;
                Ajuda.Campo<RichTextBox>(envio, "richTextBox1").Text = "alerta";

                Ajuda.Campo<Button>(envio, "button4").PerformClick();

                JanelaAlerta alerta = null;
                Assert.True(Ajuda.Esperar(() => (alerta = Janela<JanelaAlerta>()) != null));
                string texto = Ajuda.Campo<TextBox>(alerta, "textBoxAlerta").Text;
                Assert.StartsWith("MSG Alert: \r\nalerta", texto);
                Assert.Contains("Ana Souza[Financeiro - Administração] (ana@xmpp.messaging.example)", texto);
                Assert.True(alerta.Visible);
                alerta.Close();
            }
            finally
            {
                respostas.Stop();
                ChatTeste.Fechar(bruno, ana);
            }
        }

        [Fact]
        public void NotificacaoDoServidorTiraEPoeContatoNaArvore()
        {
            JanelaPrincipal ana = Ajuda.Logar("ana", "ana123");
            XmppClientConnection servidor = Conectar("notification", "servidor.example", new ConcurrentQueue<Message>());
            TreeView arvore = Ajuda.Campo<TreeView>(ana, "TreeView1");
            Action<string> notificar = tipo =>
            {
                Message m = new Message { Type = MessageType.headline, To = Ajuda.Campo<XmppClientConnection>(ana, "Conexao").MyJID, Body = Bruno };
                m.AddChild(new agsXMPP.Xml.Dom.Element("notification", "", "http://servidor.example/xmpp/contactlist#" + tipo));
                servidor.Send(m);
            };
            try
            {
                Assert.NotEmpty(arvore.Nodes.Find(Bruno, true));
                notificar("remove");
                Assert.True(Ajuda.Esperar(() => arvore.Nodes.Find(Bruno, true).Length == 0));
                notificar("add");
                Assert.True(Ajuda.Esperar(() => arvore.Nodes.Find(Bruno, true).Length == 1));
            }
            finally
            {
                servidor.Close();
                Ajuda.Fechar(ana);
            }
        }
    }
}
