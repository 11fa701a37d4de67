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
            // O tempo ocioso é o do display do teste (stubs/user32 lê o do X): a espera passa dos 300 s de verdade.
            JanelaPrincipal ana = Ajuda.Logar("ana", "ana123"), bruno = Ajuda.Logar("bruno", "bruno123");
            try
            {
                Escolher(ana, "OcupadoToolStripMenuItem");
                Assert.True(Ajuda.Esperar(() => IconeDaAna(bruno) == 2), "ana ocupada");
                Assert.True(Ajuda.Esperar(() => new IdleTime().GetIdleTime() > 300000, 330000), "300 s sem entrada");
                Ajuda.Chamar(ana, "OciosoTimerEventProcessor", null, EventArgs.Empty);
                Assert.True(Ajuda.Esperar(() => IconeDaAna(bruno) == 3), "ana ausente");
                Assert.Equal(Color.Blue.ToArgb(), CorDoAvatar(ana));
                Ajuda.Tecla();
                Ajuda.Chamar(ana, "OciosoTimerEventProcessor", null, EventArgs.Empty);
                Assert.Equal(ShowType.dnd, Ajuda.Campo<agsXMPP.XmppClientConnection>(ana, "Conexao").Show);
                Assert.True(Ajuda.Esperar(() => IconeDaAna(bruno) == 2), "ana ocupada de novo");
                Assert.Equal(Color.Red.ToArgb(), CorDoAvatar(ana));
            }
            finally
            {
                Ajuda.Fechar(ana);
                Ajuda.Fechar(bruno);
            }
        }
    }
}
