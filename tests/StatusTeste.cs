using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using agsXMPP.protocol.client;
using Xunit;

namespace XMPPClienteRallevia.Tests
{
    public class StatusTeste
    {
        static readonly Color Verde = Color.FromArgb(0x00, 0xb5, 0x4a);

        static int IconeDaAna(JanelaPrincipal janela)
        {
            TreeNode no;
            return Ajuda.Campo<System.Collections.Generic.Dictionary<string, TreeNode>>(janela, "nos_usuario")
                .TryGetValue("ana@xmpp.messaging.example", out no) ? no.ImageIndex : -1;
        }

        static int CorDoAvatar(JanelaPrincipal janela)
        {
            return ((Bitmap)Ajuda.Campo<PictureBox>(janela, "pictureBox4").Image).GetPixel(0, 0).ToArgb();
        }

        static void Escolher(JanelaPrincipal janela, string item)
        {
            Ajuda.Campo<ToolStripMenuItem>(janela, item).PerformClick();
        }

        [Fact]
        public void StatusDoMenuChegaAArvoreDoOutroComOIcone()
        {
            JanelaPrincipal ana = Ajuda.Logar("ana", "ana123"), bruno = Ajuda.Logar("bruno", "bruno123");
            try
            {
                Assert.True(Ajuda.Esperar(() => IconeDaAna(bruno) == 1), "ana online");
                Escolher(ana, "OcupadoToolStripMenuItem");
                Assert.True(Ajuda.Esperar(() => IconeDaAna(bruno) == 2), "ana ocupada");
                Assert.Equal(Color.Red.ToArgb(), CorDoAvatar(ana));
                Escolher(ana, "AusenteToolStripMenuItem");
                Assert.True(Ajuda.Esperar(() => IconeDaAna(bruno) == 3), "ana ausente");
                Assert.Equal(Color.Blue.ToArgb(), CorDoAvatar(ana));
                Escolher(ana, "OnlineToolStripMenuItem");
                Assert.True(Ajuda.Esperar(() => IconeDaAna(bruno) == 1), "ana online de novo");
                Assert.Equal(Verde.ToArgb(), CorDoAvatar(ana));
            }
            finally
            {
                Ajuda.Fechar(ana);
                Ajuda.Fechar(bruno);
            }
        }

        [Fact]
        public void OciosoFicaAusenteEUmaTeclaVoltaAoStatusAnterior()
        {
            // Um Xvfb próprio com o relógio 60 vezes mais rápido (faketime): 300 s sem entrada passam em 5 s
            // (-noreset: sem ele o servidor recomeça, e zera o tempo ocioso, a cada último cliente que sai).
            // GetLastInputInfo (stubs/user32) lê o tempo ocioso do display em DISPLAY.
            Process x = Process.Start(new ProcessStartInfo("faketime", "-f \"+0 x60\" Xvfb -displayfd 1 -nolisten tcp -noreset") { UseShellExecute = false, RedirectStandardOutput = true });
            string display = ":" + x.StandardOutput.ReadLine().Trim(), doTeste = Environment.GetEnvironmentVariable("DISPLAY");
            JanelaPrincipal ana = Ajuda.Logar("ana", "ana123"), bruno = Ajuda.Logar("bruno", "bruno123");
            try
            {
                Escolher(ana, "OcupadoToolStripMenuItem");
                Assert.True(Ajuda.Esperar(() => IconeDaAna(bruno) == 2), "ana ocupada");
                Environment.SetEnvironmentVariable("DISPLAY", display);
                Assert.True(Ajuda.Esperar(() => new IdleTime().GetIdleTime() > 300000), "300 s sem entrada");
                Ajuda.Chamar(ana, "OciosoTimerEventProcessor", null, EventArgs.Empty);
                Assert.True(Ajuda.Esperar(() => IconeDaAna(bruno) == 3), "ana ausente");
                Assert.Equal(Color.Blue.ToArgb(), CorDoAvatar(ana));
                Ajuda.Tecla(display);
                Ajuda.Chamar(ana, "OciosoTimerEventProcessor", null, EventArgs.Empty);
                Assert.Equal(ShowType.dnd, Ajuda.Campo<agsXMPP.XmppClientConnection>(ana, "Conexao").Show);
                Assert.True(Ajuda.Esperar(() => IconeDaAna(bruno) == 2), "ana ocupada de novo");
                Assert.Equal(Color.Red.ToArgb(), CorDoAvatar(ana));
            }
            finally
            {
                Environment.SetEnvironmentVariable("DISPLAY", doTeste);
                Ajuda.Fechar(ana);
                Ajuda.Fechar(bruno);
                Process.GetProcessById(int.Parse(File.ReadAllText("/proc/" + x.Id + "/task/" + x.Id + "/children").Trim())).Kill();
                x.WaitForExit(5000);
            }
        }
    }
}
