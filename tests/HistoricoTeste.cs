using System.Reflection;
using System.Windows.Forms;
using Xunit;
using static XMPPClienteRallevia.Tests.ChatTeste;

namespace XMPPClienteRallevia.Tests
{
    public class HistoricoTeste
    {
        [Fact]
        public void AnterioresMostramSoAConversaComOContatoEmOrdem()
        {
            JanelaPrincipal ana = null;
            try
            {
                ana = Ajuda.Logar("ana", "ana123");
                Ajuda.Campo<Button>(Abrir(ana, Bruno), "buttonAnteriores").PerformClick();
                Assert.True(Ajuda.Esperar(() => Conversa(ana, Bruno).Contains("Obrigado!")), "mensagens anteriores");
                string conversa = Conversa(ana, Bruno);
                int[] posicoes = { conversa.IndexOf("]" + Ana + ": Bom dia, Bruno!"), conversa.IndexOf("]" + Bruno + ": Bom dia, Ana. Tudo certo com o pedido?"),
                    conversa.IndexOf("]" + Ana + ": Sim: a nota fiscal já foi emitida."), conversa.IndexOf("]" + Bruno + ": Obrigado!") };
                Assert.True(posicoes[0] >= 0 && posicoes[0] < posicoes[1] && posicoes[1] < posicoes[2] && posicoes[2] < posicoes[3], conversa);
                Assert.DoesNotContain("entrega", conversa);
                Assert.DoesNotContain(Carla, conversa);
            }
            finally
            {
                Fechar(ana);
            }
        }

        [Fact]
        public void TokenInvalidoMostraOErroNaJanela()
        {
            JanelaPrincipal ana = null;
            FieldInfo token = typeof(Webservice.Webservice).GetField("token", BindingFlags.Instance | BindingFlags.NonPublic);
            object valido = null;
            try
            {
                ana = Ajuda.Logar("ana", "ana123");
                JanelaChat janela = Abrir(ana, Bruno);
                valido = token.GetValue(Webservice.Webservice.Instance);
                token.SetValue(Webservice.Webservice.Instance, "invalido");
                Ajuda.Campo<Button>(janela, "buttonAnteriores").PerformClick();
                Assert.True(Ajuda.Esperar(() => Conversa(ana, Bruno).Contains(Textos.errohistoricorecente + "002")), Conversa(ana, Bruno));
                Assert.DoesNotContain("Obrigado!", Conversa(ana, Bruno));
            }
            finally
            {
                token.SetValue(Webservice.Webservice.Instance, valido);
                Fechar(ana);
            }
        }
    }
}
