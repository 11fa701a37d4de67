using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace XMPPClienteRallevia.Tests
{
    public class ConfigTeste
    {
        static string Arquivo()
        {
            return File.ReadAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "MidaRioConfig.bin"));
        }

        static JanelaConfig AbrirConfig(JanelaPrincipal janela)
        {
            Ajuda.Campo<ToolStripMenuItem>(janela, "ConfiguraçõesGeraisToolStripMenuItem").PerformClick();
            Application.DoEvents();
            return Application.OpenForms.OfType<JanelaConfig>().Single();
        }

        [Fact]
        public void ConfiguracoesGeraisGravamNoOkENaoNoCancelar()
        {
            JanelaPrincipal janela = Ajuda.Abrir();
            try
            {
                JanelaConfig config = AbrirConfig(janela);
                Ajuda.Campo<ComboBox>(config, "comboTemaSom").SelectedItem = "ICQ";
                Ajuda.Campo<Button>(config, "Cancelar").PerformClick();
                Assert.True(config.IsDisposed);
                Assert.DoesNotContain(">ICQ<", Arquivo());

                config = AbrirConfig(janela);
                Ajuda.Campo<ComboBox>(config, "comboTemaSom").SelectedItem = "IPhone";
                Ajuda.Campo<TextBox>(config, "textSenhaProxy").Text = "proxy123";
                Ajuda.Campo<Button>(config, "OK").PerformClick();
                Assert.True(config.IsDisposed);
                Assert.Contains(">IPhone<", Arquivo());
                Assert.DoesNotContain("proxy123", Arquivo()); // a senha vai cifrada
                Config.Instance.LoadFromFile();
                Assert.Equal(SonsTema.IPhone, Config.Instance.TemadeSom);
                Assert.Equal("proxy123", Config.Instance.SenhaProxy);
            }
            finally
            {
                janela.Dispose();
            }
        }

        [Fact]
        public void TemaTradicionalFicaGravado()
        {
            JanelaPrincipal janela = Ajuda.Abrir();
            try
            {
                Ajuda.Campo<ToolStripMenuItem>(janela, "tradicionalToolStripMenuItem").PerformClick();
                Assert.Contains(">Tradicional<", Arquivo());
            }
            finally
            {
                Config.Instance.Tema = Temas.Azul;
                Config.Instance.SaveToFile();
                janela.Dispose();
            }
        }

        [Fact]
        public void EnglishTrocaMenusETextosEValeAoReiniciar()
        {
            CultureInfo antes = Thread.CurrentThread.CurrentUICulture;
            JanelaPrincipal janela = Ajuda.Abrir(), outra = null;
            try
            {
                Ajuda.Campo<ToolStripMenuItem>(janela, "englishToolStripMenuItem").PerformClick();
                Assert.Equal("File", Ajuda.Campo<ToolStripMenuItem>(janela, "arquivoToolStripMenuItem").Text);
                Assert.Equal("General settings", Ajuda.Campo<ToolStripMenuItem>(janela, "ConfiguraçõesGeraisToolStripMenuItem").Text);
                Assert.Equal("Sign in", Ajuda.Campo<Button>(janela, "OK").Text);
                Assert.Equal("Please wait... Loading contact list", Textos.carregandocontatos);

                // Reiniciar: o idioma salvo vale antes de a janela ser montada.
                Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
                outra = new JanelaPrincipal();
                Assert.Equal("File", Ajuda.Campo<ToolStripMenuItem>(outra, "arquivoToolStripMenuItem").Text);
            }
            finally
            {
                Config.Instance.Idioma = null;
                Config.Instance.SaveToFile();
                Thread.CurrentThread.CurrentUICulture = antes;
                janela.Dispose();
                if (outra != null)
                    outra.Dispose();
            }
        }

        [Fact]
        public void UsuarioPersonalizadoRecebeCorELogoDoServico()
        {
            JanelaPrincipal janela = Ajuda.Logar("carla", "carla123");
            try
            {
                int cor = ColorTranslator.FromHtml("#336699").ToArgb();
                Assert.True(Ajuda.Esperar(() => Ajuda.Campo<Panel>(janela, "panel2").BackColor.ToArgb() == cor));
                Assert.Equal(cor, Ajuda.Campo<Panel>(janela, "panel1").BackColor.ToArgb());
                Assert.Equal(cor, Ajuda.Campo<Panel>(janela, "panelConectando").BackColor.ToArgb());
                Assert.Equal(64, Ajuda.Campo<PictureBox>(janela, "pictureBox2").Image.Width);
            }
            finally
            {
                Config.Instance.Personalizado = false;
                Config.Instance.SaveToFile();
                // OnClose chega pela thread da conexão: a janela ainda precisa existir para o BeginInvoke.
                Ajuda.Chamar(janela, "desconectarOnSuspend");
                Ajuda.Esperar(() => false, 1500);
                Ajuda.Fechar(janela);
            }
        }
    }
}
