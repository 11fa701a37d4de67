using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using agsXMPP;
using XMPPClienteRallevia.AcessoRemoto;
using XMPPClienteRallevia.InformacaoRemota;
using Xunit;
using Mensagem = agsXMPP.protocol.client.Message;
using Timer = System.Windows.Forms.Timer;

namespace XMPPClienteRallevia.Tests
{
    public class AcessoRemotoTeste
    {
        const string Ana = "ana@xmpp.messaging.example";
        const string Bruno = "bruno@xmpp.messaging.example";

        /// <summary>Porta em LISTEN (0A) em /proc/net/tcp; o GetActiveTcpListeners do Mono inclui TIME_WAIT.</summary>
        static bool Escutando(int porta)
        {
            return File.ReadLines("/proc/net/tcp").Skip(1).Select(l => l.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                .Any(c => c[1].EndsWith(":" + porta.ToString("X4")) && c[3] == "0A");
        }

        static string Xdotool(string args)
        {
            Process p = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false, RedirectStandardOutput = true });
            string saida = p.StandardOutput.ReadToEnd().Trim();
            p.WaitForExit();
            return saida;
        }

        static XmppClientConnection Conexao(JanelaPrincipal j)
        {
            return Ajuda.Campo<XmppClientConnection>(j, "Conexao");
        }

        /// <summary>Ana e Bruno logados no mesmo processo, como duas cópias do programa.</summary>
        static void Dois(Action<JanelaPrincipal, JanelaPrincipal> teste)
        {
            JanelaPrincipal ana = Ajuda.Logar("ana", "ana123"), bruno = null;
            try
            {
                bruno = Ajuda.Logar("bruno", "bruno123");
                teste(ana, bruno);
            }
            finally
            {
                if (bruno != null)
                    Ajuda.Fechar(bruno);
                Ajuda.Fechar(ana);
            }
        }

        /// <summary>Bruno clica com o botão direito em Ana e escolhe "Solicitar acesso remoto".</summary>
        static void Solicitar(JanelaPrincipal bruno)
        {
            TreeView arvore = Ajuda.Campo<TreeView>(bruno, "TreeView1");
            Assert.True(Ajuda.Esperar(() => Ajuda.Campo<Dictionary<string, Jid>>(bruno, "_usuariosJid").ContainsKey(Ana) && arvore.Nodes.Find(Ana, true).Any()));
            arvore.SelectedNode = arvore.Nodes.Find(Ana, true).First();
            Ajuda.Chamar(bruno, "solicitarAcessoRemotoToolStripMenuItem_Click", bruno, EventArgs.Empty);
        }

        [Fact]
        public void AcessoAceitoMostraATelaDeAnaNoVisualizadorDeBrunoPeloRelay()
        {
            List<string> vistas = new List<string>();
            Timer sim = Ajuda.Responder(DialogResult.Yes, vistas);
            try
            {
                Dois((ana, bruno) =>
                {
                    Solicitar(bruno);
                    // O título do visualizador traz o nome da área de trabalho que o x11vnc de Ana mandou pelo relay.
                    Assert.True(Ajuda.Esperar(() => Xdotool("search --name \"TightVNC: " + Ana + "\"") != "", 30000), "visualizador com a tela de Ana");
                    Assert.Contains(vistas, t => t.StartsWith(Bruno + " (") && t.EndsWith("deseja acessar remotamente o seu sistema."));
                    Xdotool("search --name \"TightVNC: " + Ana + "\" windowkill");
                    Assert.True(Ajuda.Esperar(() => !Escutando(5900), 10000), "x11vnc encerrado com a sessão");
                });
            }
            finally
            {
                sim.Stop();
            }
        }

        [Fact]
        public void RecusaMostraAvisoENaoIniciaNada()
        {
            List<string> vistas = new List<string>();
            Timer nao = Ajuda.Responder(DialogResult.No, vistas), ok = Ajuda.Responder(DialogResult.OK, vistas);
            try
            {
                Dois((ana, bruno) =>
                {
                    Solicitar(bruno);
                    Assert.True(Ajuda.Esperar(() => vistas.Contains("Usuário recusou o acesso remoto.")));
                    Assert.Contains(vistas, t => t.StartsWith(Bruno + " ("));
                    Assert.False(Escutando(5900) || Escutando(5901));
                });
            }
            finally
            {
                nao.Stop();
                ok.Stop();
            }
        }

        [Fact]
        public void REQOKSemPedidoNaoIniciaNada()
        {
            Dois((ana, bruno) =>
            {
                bool tratada = false;
                Conexao(bruno).OnMessage += (s, m) => bruno.BeginInvoke(new Action(() => tratada = true));
                Mensagem msg = new Mensagem { To = Conexao(bruno).MyJID };
                msg.AddChild(new AcessoRemotoPacket { Mensagem = "REQOK", IP = "127.0.0.1" });
                Conexao(ana).Send(msg);
                Assert.True(Ajuda.Esperar(() => tratada));
                Assert.False(Ajuda.Esperar(() => Escutando(5901), 2000));
            });
        }

        [Fact]
        public void PedidoDeInformacaoERespondidoComONomeDaMaquina()
        {
            Dois((ana, bruno) =>
            {
                InformacaoRemotaPacket resposta = null;
                Conexao(bruno).OnMessage += (s, m) => resposta = resposta ?? m.SelectSingleElement(typeof(InformacaoRemotaPacket)) as InformacaoRemotaPacket;
                Mensagem msg = new Mensagem { To = Conexao(ana).MyJID };
                msg.AddChild(new InformacaoRemotaPacket { FLAG = "REQ" });
                Conexao(bruno).Send(msg);
                Assert.True(Ajuda.Esperar(() => resposta != null));
                Assert.Equal("RESP", resposta.FLAG);
                Assert.Equal(Dns.GetHostName(), resposta.NomeHost);
            });
        }
    }
}
