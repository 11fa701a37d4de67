using System;
using System.Linq;
using System.Windows.Forms;
using agsXMPP;
using agsXMPP.protocol.iq.roster;
using XMPPClienteRallevia.MensagemRapida;
using Xunit;
using Message = agsXMPP.protocol.client.Message;

namespace XMPPClienteRallevia.Tests
{
    public class MenusTeste
    {
        static T Aberta<T>() where T : Form
        {
            return Application.OpenForms.OfType<T>().Last();
        }

        [Fact]
        public void MensagemRapidaSaiComAssuntoETextoParaOContatoEscolhido()
        {
            JanelaPrincipal janela = Ajuda.Logar("ana", "ana123");
            XmppClientConnection carla = Ajuda.Sessao("carla");
            MensagemRapidaPacket recebido = null;
            carla.OnLogin += s => carla.SendMyPresence();
            carla.OnMessage += (s, m) => recebido = recebido ?? m.SelectSingleElement(typeof(MensagemRapidaPacket)) as MensagemRapidaPacket;
            carla.Open();
            try
            {
                Assert.True(Ajuda.Esperar(() => carla.Authenticated));
                Ajuda.Chamar(janela, "mensagensRápidasToolStripMenuItem_Click", null, EventArgs.Empty);
                JanelaMensagensRapidas mr = Aberta<JanelaMensagensRapidas>();
                ComboBox contatos = Ajuda.Campo<ComboBox>(mr, "comboBoxContato");
                Assert.Contains("Bruno Lima", contatos.Items.Cast<object>().Select(contatos.GetItemText));
                contatos.SelectedIndex = contatos.FindStringExact("Carla Dias");
                Ajuda.Campo<TextBox>(mr, "textBoxAssunto").Text = "Reunião";
                Ajuda.Campo<TextBox>(mr, "textBoxMensagem").Text = "Às 15h na sala 2";
                Ajuda.Campo<Button>(mr, "buttonEnviar").PerformClick();

                Assert.True(Ajuda.Esperar(() => recebido != null));
                Assert.Equal("Reunião", recebido.Assunto);
                Assert.Equal("Às 15h na sala 2", recebido.Mensagem);
            }
            finally
            {
                carla.Close();
                Ajuda.Fechar(janela);
            }
        }

        [Fact]
        public void UsuarioPostoNumGrupoPelaAdministracaoEstaNeleNoNovoLogin()
        {
            JanelaPrincipal janela = Ajuda.Logar("ana", "ana123");
            Ajuda.Chamar(janela, "gerenciarUsuariosGruposToolStripMenuItem_Click", null, EventArgs.Empty);
            JanelaAdministracao adm = Aberta<JanelaAdministracao>();
            Ajuda.Campo<ListBox>(adm, "listBoxUsuarios").SelectedItem = "carla@xmpp.messaging.example";
            Ajuda.Campo<TextBox>(adm, "textBoxGrupo").Text = "Equipe";
            Ajuda.Campo<Button>(adm, "buttonAdicionar").PerformClick();
            adm.Close();
            Ajuda.Fechar(janela);

            // Novo login de ana: o roster que o servidor devolve traz carla no grupo.
            XmppClientConnection ana = Ajuda.Sessao("ana");
            RosterItem carla = null;
            ana.OnRosterItem += (s, item) => { if (item.Jid.Bare == "carla@xmpp.messaging.example") carla = item; };
            ana.Open();
            try
            {
                Assert.True(Ajuda.Esperar(() => carla != null));
                Assert.Contains(carla.GetGroups(), g => g.Name == "Equipe");
            }
            finally
            {
                ana.Close();
            }
        }
    }
}
