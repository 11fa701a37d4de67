using System;
using System.Windows.Forms;
using Message = agsXMPP.protocol.client.Message;
using agsXMPP;
using agsXMPP.protocol.client;
using XMPPClienteRallevia.AcessoRemoto;
using XMPPClienteRallevia.TransferenciaArquivo;
using Xunit;

namespace XMPPClienteRallevia.Tests
{
    public class InicioTeste
    {
        [Fact]
        public void JanelaPrincipalAbreNoPainelDeLogin()
        {
            JanelaPrincipal janela = Ajuda.Abrir();
            try
            {
                Assert.True(janela.IsHandleCreated);
                Assert.True(Ajuda.Campo<Panel>(janela, "panel1").Visible);
                Assert.False(Ajuda.Campo<Panel>(janela, "panel3").Visible);
                Assert.False(Ajuda.Campo<Panel>(janela, "panelConectando").Visible);

                // Fechar só minimiza; o desligamento do Windows fecha de fato.
                FormClosingEventArgs fechar = new FormClosingEventArgs(CloseReason.UserClosing, false), desligar = new FormClosingEventArgs(CloseReason.WindowsShutDown, false);
                Ajuda.Chamar(janela, "JanelaPrincipal_FormClosing", janela, fechar);
                Ajuda.Chamar(janela, "JanelaPrincipal_FormClosing", janela, desligar);
                Assert.True(fechar.Cancel);
                Assert.False(desligar.Cancel);
            }
            finally
            {
                janela.Dispose();
            }
        }

        [Fact]
        public void PacotesDoProjetoVoltamPeloFactoryComOsMesmosValores()
        {
            // A janela registra os pacotes do projeto no factory, como ao iniciar o programa.
            new JanelaPrincipal().Dispose();

            AcessoRemotoPacket acesso = new AcessoRemotoPacket();
            acesso.Mensagem = "REQ";
            acesso.IP = "10.1.2.3";
            string xml = acesso.ToString();
            Assert.Contains("<acessoremoto xmlns=\"elleto:acessoremoto\">", xml);
            Assert.Contains("<mensagem>REQ</mensagem>", xml);

            TransferenciaArquivoPacket arquivo = new TransferenciaArquivoPacket();
            arquivo.Mensagem = "REQ";
            arquivo.NomeArquivo = "relatório & contas.txt";
            UsuarioPrivado perfil = new UsuarioPrivado();
            perfil.Id = 7;
            perfil.Nome = "Ana Souza";

            XmppClientConnection conexao = Ajuda.Sessao("carla");
            Message recebida = null;
            conexao.OnLogin += s => { };
            conexao.OnMessage += (s, m) => { if (m.Body == "pacotes") recebida = m; };
            conexao.Open();
            try
            {
                Assert.True(Ajuda.Esperar(() => conexao.Authenticated));
                Message msg = new Message();
                msg.To = conexao.MyJID;
                msg.Body = "pacotes";
                msg.AddChild(acesso);
                msg.AddChild(arquivo);
                msg.AddChild(perfil);
                conexao.Send(msg);
                Assert.True(Ajuda.Esperar(() => recebida != null));

                Assert.True(recebida.HasTag(typeof(AcessoRemotoPacket)));
                AcessoRemotoPacket a = recebida.SelectSingleElement(typeof(AcessoRemotoPacket)) as AcessoRemotoPacket;
                Assert.Equal("REQ", a.Mensagem);
                Assert.Equal("10.1.2.3", a.IP);
                TransferenciaArquivoPacket t = recebida.SelectSingleElement(typeof(TransferenciaArquivoPacket)) as TransferenciaArquivoPacket;
                Assert.Equal("relatório & contas.txt", t.NomeArquivo);
                UsuarioPrivado p = recebida.SelectSingleElement(typeof(UsuarioPrivado)) as UsuarioPrivado;
                Assert.Equal(7, p.Id);
                Assert.Equal("Ana Souza", p.Nome);
                Assert.Equal(MessageType.normal, recebida.Type);
            }
            finally
            {
                conexao.Close();
            }
        }
    }
}
