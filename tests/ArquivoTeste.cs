using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using agsXMPP;
using agsXMPP.Xml.Dom;
using agsXMPP.protocol.client;
using XMPPClienteRallevia.Webservice;
using Xunit;

namespace XMPPClienteRallevia.Tests
{
    public class ArquivoTeste
    {
        static readonly string Pessoal = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

        static string Criar(string nome, byte[] conteudo)
        {
            string pasta = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(pasta);
            string caminho = Path.Combine(pasta, nome);
            File.WriteAllBytes(caminho, conteudo);
            return caminho;
        }

        static XmppClientConnection Conexao(JanelaPrincipal j) { return Ajuda.Campo<XmppClientConnection>(j, "Conexao"); }

        static Form Aberta(string tipo) { return Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == tipo); }

        // Botão "Enviar arquivo" da conversa com o arquivo já escolhido.
        static JanelaChat Enviar(JanelaPrincipal de, string para, string caminho)
        {
            JanelaChat chat = ChatTeste.Abrir(de, para);
            Assert.True(Ajuda.Esperar(() => Ajuda.Campo<Button>(chat, "buttonArquivo").Enabled));
            Ajuda.Chamar(chat, "enviarArquivo", caminho);
            return chat;
        }

        [Fact]
        public void AssinanteEnviaPorReqReqokEOArquivoChegaIgual()
        {
            JanelaPrincipal ana = Ajuda.Logar("ana", "ana123"), bruno = Ajuda.Logar("bruno", "bruno123");
            Timer sim = Ajuda.Responder(DialogResult.Yes);
            try
            {
                byte[] conteudo = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("linha de texto\r\n", 9000)));
                Enviar(ana, ChatTeste.Bruno, Criar("relatorio.txt", conteudo));
                Assert.True(Ajuda.Esperar(() => Aberta("JanelaTACliente") != null && Aberta("JanelaTAServidor") != null
                    && Ajuda.Campo<Label>(Aberta("JanelaTAServidor"), "label1").Text == string.Format(Textos.transferenciacompleta, "relatorio.txt")));
                Assert.Equal(conteudo, File.ReadAllBytes(Path.Combine(Pessoal, "ChatSeguro Downloads", "relatorio.txt")));
            }
            finally
            {
                sim.Stop();
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name.StartsWith("JanelaTA")).ToList()) f.Close();
                ChatTeste.Fechar(ana, bruno);
            }
        }

        [Fact]
        public void ReqRecusadoNaoAbreJanelaEAvisaQuemEnvia()
        {
            JanelaPrincipal ana = Ajuda.Logar("ana", "ana123"), bruno = Ajuda.Logar("bruno", "bruno123");
            List<string> vistas = new List<string>();
            Timer nao = Ajuda.Responder(DialogResult.No, vistas);
            try
            {
                Enviar(ana, ChatTeste.Bruno, Criar("recusado.txt", new byte[] { 1, 2, 3 }));
                Assert.True(Ajuda.Esperar(() => vistas.Contains("Usuário recusou o envio de arquivo")));
                Assert.Null(Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name.StartsWith("JanelaTA")));
            }
            finally
            {
                nao.Stop();
                ChatTeste.Fechar(ana, bruno);
            }
        }

        [Fact]
        public void OfertaSiComIbbDeOutroClienteChegaIgual()
        {
            JanelaPrincipal ana = Ajuda.Logar("ana", "ana123");
            XmppClientConnection carla = Ajuda.Sessao("carla", "raw");
            try
            {
                bool logada = false;
                carla.OnLogin += s => logada = true;
                carla.Open();
                Assert.True(Ajuda.Esperar(() => logada));
                byte[] conteudo = new byte[10000];
                new Random(9).NextBytes(conteudo);
                Func<string, string, string, Element> el = (tag, ns, atributos) =>
                {
                    Element e = new Element(tag, null, ns);
                    foreach (string a in atributos.Split(' ')) Ajuda.Chamar(e, "SetAttribute", a.Split('=')[0], a.Split('=')[1]);
                    return e;
                };
                Func<Element, IQ> iq = q => { IQ i = new IQ(IqType.set) { To = Conexao(ana).MyJID }; i.GenerateId(); i.AddChild(q); return i; };
                Element si = el("si", "http://jabber.org/protocol/si", "id=s1 profile=http://jabber.org/protocol/si/profile/file-transfer");
                si.AddChild(el("file", "http://jabber.org/protocol/si/profile/file-transfer", "name=foto.bin size=" + conteudo.Length));
                IQ resposta = null;
                carla.IqGrabber.SendIq(iq(si), (s, r, d) => resposta = r);
                Assert.True(Ajuda.Esperar(() => Aberta("frmFileTransfer") != null));
                Form janela = Aberta("frmFileTransfer");
                Assert.Contains("foto.bin", Ajuda.Campo<Label>(janela, "label1").Text);
                janela.Invoke(new MethodInvoker(() => Ajuda.Campo<Button>(janela, "button1").PerformClick()));
                Assert.True(Ajuda.Esperar(() => resposta != null));
                Assert.Equal(IqType.result, resposta.Type);
                Assert.Contains("http://jabber.org/protocol/ibb", resposta.ToString());
                carla.Send(iq(el("open", "http://jabber.org/protocol/ibb", "sid=s1 block-size=4096")));
                for (int i = 0; i * 4096 < conteudo.Length; i++)
                {
                    Element dados = el("data", "http://jabber.org/protocol/ibb", "sid=s1 seq=" + i);
                    dados.Value = Convert.ToBase64String(conteudo, i * 4096, Math.Min(4096, conteudo.Length - i * 4096));
                    carla.Send(iq(dados));
                }
                IQ fim = null;
                carla.IqGrabber.SendIq(iq(el("close", "http://jabber.org/protocol/ibb", "sid=s1")), (s, r, d) => fim = r);
                Assert.True(Ajuda.Esperar(() => fim != null));
                Assert.Equal(conteudo, File.ReadAllBytes(Path.Combine(Pessoal, "ChatSeguro Downloads", "foto.bin")));
                janela.Invoke(new MethodInvoker(janela.Close));
            }
            finally
            {
                carla.Close();
                ChatTeste.Fechar(ana);
            }
        }

        [Fact]
        public void NaoAssinanteFazUploadEOContatoBaixaClicandoNaConversa()
        {
            // bruno por último: o webservice guarda o token do último login do processo.
            JanelaPrincipal ana = Ajuda.Logar("ana", "ana123"), bruno = Ajuda.Logar("bruno", "bruno123");
            try
            {
                byte[] conteudo = Encoding.UTF8.GetBytes("planilha de compras");
                Enviar(bruno, ChatTeste.Ana, Criar("compras.txt", conteudo));
                Assert.True(Ajuda.Esperar(() => ChatTeste.Conversa(ana, ChatTeste.Bruno).Contains("fs.messaging-host.example/files/")));
                JanelaChat chat = ana.janelasChat[ChatTeste.Bruno];
                chat.WindowState = FormWindowState.Normal;
                TextBox conversa = Ajuda.Campo<TextBox>(chat, "textBoxConversa");
                System.Drawing.Point p = conversa.GetPositionFromCharIndex(conversa.Text.IndexOf("/files/"));
                Ajuda.Chamar(chat, "textBoxConversa_MouseClick", conversa, new MouseEventArgs(MouseButtons.Left, 1, p.X + 2, p.Y + 2, 0));
                Assert.True(Ajuda.Esperar(() => conversa.Text.Contains(string.Format(Textos.transferenciacompleta, "compras.txt"))));
                Assert.Equal(conteudo, File.ReadAllBytes(Path.Combine(Pessoal, "MidaRio Downloads", "compras.txt")));
            }
            finally
            {
                ChatTeste.Fechar(ana, bruno);
            }
        }

        [Fact]
        public void ArquivoAcimaDe50MbEhRecusadoPeloSendfile()
        {
            string grande = Criar("grande.bin", new byte[0]);
            using (FileStream f = File.OpenWrite(grande)) f.SetLength(50000001);
            List<string> vistas = new List<string>();
            Timer ok = Ajuda.Responder(DialogResult.OK, vistas);
            try
            {
                UploadWebservice envio = new UploadWebservice();
                envio.sendfile(grande, "ana@xmpp.messaging.example");
                Assert.Contains(vistas, t => t.Contains("50Mb"));
                Assert.False(envio.myWebClient.IsBusy);
            }
            finally
            {
                ok.Stop();
                File.Delete(grande);
            }
        }
    }
}
