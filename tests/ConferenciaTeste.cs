using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using agsXMPP;
using agsXMPP.protocol.x.muc;
using Xunit;

namespace XMPPClienteRallevia.Tests
{
    public class ConferenciaTeste
    {
        // Preenche o diálogo de "Iniciar uma conferência" como o usuário e clica OK; devolve a janela da sala criada.
        static JanelaMUC Criar(JanelaPrincipal janela, string nome, params string[] convidados)
        {
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form d = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Name == "novaConferencia");
                if (d == null)
                    return;
                timer.Stop();
                Control[] cs = d.Controls.Cast<Control>().ToArray();
                cs.OfType<TextBox>().First().Text = nome;
                CheckedListBox lista = cs.OfType<CheckedListBox>().First();
                for (int i = 0; i < lista.Items.Count; i++)
                    lista.SetItemChecked(i, convidados.Any(c => lista.Items[i].ToString().Contains(c)));
                ((Button)d.AcceptButton).PerformClick();
            };
            timer.Start();
            List<JanelaMUC> antes = Application.OpenForms.OfType<JanelaMUC>().ToList();
            Ajuda.Chamar(janela, "iniciarUmaConferênciaToolStripMenuItem_Click", janela, EventArgs.Empty);
            return Application.OpenForms.OfType<JanelaMUC>().Single(m => !antes.Contains(m));
        }

        static JanelaMUC Sala(JanelaPrincipal janela, string sala)
        {
            XmppClientConnection c = Ajuda.Campo<XmppClientConnection>(janela, "Conexao");
            return Application.OpenForms.OfType<JanelaMUC>().FirstOrDefault(m => m.Name == sala && Ajuda.Campo<XmppClientConnection>(m, "conexao") == c);
        }

        static string Texto(JanelaMUC m) { return Ajuda.Campo<TextBox>(m, "mensagens").Text; }

        static void Dizer(JanelaMUC m, string texto)
        {
            Ajuda.Campo<TextBox>(m, "texto").Text = texto;
            Ajuda.Chamar(m, "enviar_Click", m, EventArgs.Empty);
        }

        static TreeNode No(JanelaPrincipal janela, string nome)
        {
            TreeNode conferencias = Ajuda.Campo<TreeView>(janela, "TreeView1").Nodes.Cast<TreeNode>().FirstOrDefault(n => n.Text == "- Conferências -");
            return conferencias == null ? null : conferencias.Nodes.Cast<TreeNode>().FirstOrDefault(n => n.Text == nome);
        }

        // Pergunta os bookmarks pelo próprio getBookmarks até o servidor responder o esperado.
        static bool Guardada(JanelaPrincipal janela, string sala, bool esperado)
        {
            for (int i = 0; i < 10; i++)
            {
                Ajuda.Chamar(janela, "getBookmarks");
                if (Ajuda.Esperar(() => Ajuda.Campo<Dictionary<string, agsXMPP.protocol.extensions.bookmarks.Conference>>(janela, "conferencias").ContainsKey(sala) == esperado, 1000))
                    return true;
            }
            return false;
        }

        static void FecharTudo(params JanelaPrincipal[] janelas)
        {
            foreach (JanelaMUC m in Application.OpenForms.OfType<JanelaMUC>().ToList())
            {
                m.suspendComputer = true;
                m.Close();
            }
            foreach (JanelaPrincipal j in janelas)
            {
                Ajuda.Campo<Dictionary<string, JanelaMUC>>(j, "_janelasMUC").Clear();
                Ajuda.Fechar(j);
            }
        }

        [Fact]
        public void ConferenciaPeloMenuChegaAoConvidadoEOsDoisConversam()
        {
            JanelaPrincipal ana = Ajuda.Logar("ana", "ana123"), bruno = Ajuda.Logar("bruno", "bruno123");
            List<string> vistas = new List<string>();
            Timer sim = Ajuda.Responder(DialogResult.Yes, vistas);
            try
            {
                JanelaMUC da = Criar(ana, "Reunião", "bruno@"), db = null;
                Assert.True(Ajuda.Esperar(() => (db = Sala(bruno, da.Name)) != null));
                Assert.Contains(vistas, v => v.Contains("Ana Souza") && v.Contains("Reunião"));
                Assert.True(Ajuda.Esperar(() => Ajuda.Campo<ListBox>(da, "ocupantes").Items.Contains("Bruno Lima")));
                Dizer(da, "oi bruno");
                Dizer(db, "oi ana");
                Assert.True(Ajuda.Esperar(() => Texto(db).Contains("Ana Souza: oi bruno") && Texto(da).Contains("Bruno Lima: oi ana")));
                Assert.NotNull(No(ana, "Reunião"));
                Assert.NotNull(No(bruno, "Reunião"));

                // Bruno tem JanelaFixa: fechar só minimiza. Ana não tem: fechar sai da conferência e tira a sala da árvore.
                // (Sem gerenciador de janelas no Xvfb o pedido de minimizar não muda o WindowState.)
                db.Close();
                Assert.False(db.IsDisposed);
                da.Close();
                Assert.True(da.IsDisposed);
                Assert.Null(No(ana, "Reunião"));
                Assert.True(Ajuda.Esperar(() => !Ajuda.Campo<ListBox>(db, "ocupantes").Items.Contains("Ana Souza")));
            }
            finally
            {
                sim.Stop();
                FecharTudo(ana, bruno);
            }
        }

        [Fact]
        public void SalaGuardadaVoltaNaArvoreDepoisDeNovoLogin()
        {
            JanelaPrincipal carla = Ajuda.Logar("carla", "carla123");
            try
            {
                JanelaMUC sala = Criar(carla, "Planejamento");
                string jidSala = sala.getConferenceJid();
                Assert.True(Guardada(carla, jidSala, true));
                FecharTudo(carla);

                carla = Ajuda.Logar("carla", "carla123");
                Assert.True(Ajuda.Esperar(() => No(carla, "Planejamento") != null && (sala = Sala(carla, jidSala)) != null));
                Assert.Equal(jidSala, No(carla, "Planejamento").Name);

                // Carla não tem JanelaFixa: fechar sai da sala, tira da árvore e apaga o bookmark.
                sala.Close();
                Assert.Null(No(carla, "Planejamento"));
                Assert.True(Guardada(carla, jidSala, false));
            }
            finally
            {
                FecharTudo(carla);
            }
        }

        [Fact]
        public void ConviteMediadoDeQuemNaoEstaNaListaPedeConfirmacaoERecusa()
        {
            JanelaPrincipal ana = Ajuda.Logar("ana", "ana123");
            XmppClientConnection sala = Ajuda.Sessao("notification", "sala", "servidor.example");
            bool recusado = false;
            sala.OnLogin += s => sala.SendMyPresence();
            sala.OnMessage += (s, m) =>
            {
                User u = m.SelectSingleElement(typeof(User)) as User;
                if (u != null && u.Decline != null)
                    recusado = true;
            };
            List<string> vistas = new List<string>();
            Timer nao = Ajuda.Responder(DialogResult.No, vistas);
            try
            {
                sala.Open();
                Assert.True(Ajuda.Esperar(() => sala.Authenticated));
                // Só o elemento muc#user, como a sala manda, e de quem não está na lista de contatos.
                Invite convite = new Invite();
                Ajuda.Chamar(convite, "SetAttribute", "from", "notification@servidor.example");
                convite.SetTag("reason", "Sala externa");
                User x = new User();
                x.AddChild(convite);
                agsXMPP.protocol.client.Message m = new agsXMPP.protocol.client.Message { To = Ajuda.Campo<XmppClientConnection>(ana, "Conexao").MyJID, Body = "convite" };
                m.AddChild(x);
                sala.Send(m);
                Assert.True(Ajuda.Esperar(() => recusado));
                Assert.Contains(vistas, v => v.Contains("Sala externa"));
            }
            finally
            {
                nao.Stop();
                sala.Close();
                ChatTeste.Fechar(ana);
            }
        }

        [Fact]
        public void ConviteRecusadoEnviaARecusa()
        {
            JanelaPrincipal ana = Ajuda.Logar("ana", "ana123"), carla = Ajuda.Logar("carla", "carla123");
            List<string> recusas = new List<string>();
            Ajuda.Campo<XmppClientConnection>(ana, "Conexao").OnMessage += (s, m) =>
            {
                User u = m.SelectSingleElement(typeof(User)) as User;
                if (u != null && u.Decline != null)
                    lock (recusas) recusas.Add(u.Decline.From.Bare);
            };
            Timer nao = Ajuda.Responder(DialogResult.No);
            try
            {
                string jidSala = Criar(ana, "Recusa", "carla@").Name;
                Assert.True(Ajuda.Esperar(() => { lock (recusas) return recusas.Contains("carla@xmpp.messaging.example"); }));
                Assert.Null(Sala(carla, jidSala));
                Assert.Null(No(carla, "Recusa"));
            }
            finally
            {
                nao.Stop();
                FecharTudo(ana, carla);
            }
        }
    }
}
