using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;

namespace XMPPClienteRallevia.Tests
{
    /// <summary>
    /// Apoio dos testes: campos e métodos privados das janelas, espera com o laço de mensagens
    /// rodando, e o login pela janela principal contra os servidores locais (test.sh os inicia).
    /// </summary>
    static class Ajuda
    {
        public static int Porta
        {
            get { return int.Parse(Environment.GetEnvironmentVariable("XMPP_PORT") ?? "5222"); }
        }

        /// <summary>
        /// Uma sessão XMPP crua (sem janela) de um usuário de exemplo (senha: nome + "123"), ainda fechada:
        /// o teste liga os eventos e chama Open.
        /// </summary>
        public static agsXMPP.XmppClientConnection Sessao(string usuario, string recurso = "teste", string dominio = "xmpp.messaging.example")
        {
            return new agsXMPP.XmppClientConnection { Server = dominio, ConnectServer = "xmpp.messaging.example", Port = Porta,
                Username = usuario, Password = usuario + "123", Resource = recurso };
        }

        public static T Campo<T>(object o, string nome)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(nome, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (f != null)
                    return (T)f.GetValue(o);
            }
            throw new MissingFieldException(o.GetType().Name, nome);
        }

        public static object Chamar(object o, string nome, params object[] args)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (m.Name == nome && m.GetParameters().Length == args.Length)
                        return m.Invoke(o, args);
                }
            }
            throw new MissingMethodException(o.GetType().Name, nome);
        }

        /// <summary>Roda o laço de mensagens até a condição valer ou o tempo acabar.</summary>
        public static bool Esperar(Func<bool> condicao, int ms = 15000)
        {
            DateTime fim = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < fim)
            {
                Application.DoEvents();
                if (condicao())
                    return true;
                Thread.Sleep(20);
            }
            return condicao();
        }

        public static JanelaPrincipal Abrir()
        {
            // Sem conexão automática com o login salvo por um teste anterior.
            Config.Instance.ConectarAutomatico = false;
            Config.Instance.SaveToFile();
            JanelaPrincipal janela = new JanelaPrincipal();
            janela.Show();
            Application.DoEvents();
            return janela;
        }

        /// <summary>Digita login e senha e clica OK, como o usuário; espera a árvore de contatos carregada.</summary>
        public static JanelaPrincipal Logar(string login, string senha, bool esperarArvore = true)
        {
            JanelaPrincipal janela = Abrir();
            Campo<TextBox>(janela, "textBox1").Text = login;
            Campo<TextBox>(janela, "textBox2").Text = senha;
            Campo<ComboBox>(janela, "comboBox1").SelectedItem = null;
            Campo<CheckBox>(janela, "checkBox2").Checked = false;
            Config.Instance.Porta = Porta;
            Tecla(); // digitar é entrada no display: o tempo ocioso do X volta a zero
            Chamar(janela, "OK_Click", janela, EventArgs.Empty);
            if (esperarArvore && !Esperar(() => Campo<Panel>(janela, "panel3").Visible && Campo<bool>(janela, "carregado")))
                throw new TimeoutException("login de " + login + " não terminou");
            return janela;
        }

        /// <summary>Aperta shift de verdade (xdotool) no display dado ou no do processo.</summary>
        public static void Tecla(string display = null)
        {
            ProcessStartInfo p = new ProcessStartInfo("xdotool", "key shift") { UseShellExecute = false };
            if (display != null)
                p.EnvironmentVariables["DISPLAY"] = display;
            using (Process x = Process.Start(p))
                x.WaitForExit();
        }

        /// <summary>
        /// Enquanto ativo, responde cada MessageBox aberta clicando o botão da resposta dada (ou o único botão).
        /// Devolve o timer, que o teste para com Stop(); os textos mostrados ficam em vistas.
        /// </summary>
        public static Timer Responder(DialogResult resposta, System.Collections.Generic.List<string> vistas = null)
        {
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in new System.Collections.Generic.List<Form>(System.Linq.Enumerable.Cast<Form>(Application.OpenForms)))
                {
                    if (!f.GetType().Name.Contains("MessageBox"))
                        continue;
                    // No Mono o texto fica no campo msgbox_text e os botões só têm o nome da resposta.
                    FieldInfo texto = f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                    foreach (Control c in f.Controls)
                    {
                        Button b = c as Button;
                        if (b != null && (b.DialogResult == resposta || b.Text == resposta.ToString() || f.Controls.Count == 1))
                        {
                            if (vistas != null && texto != null)
                                vistas.Add((string)texto.GetValue(f));
                            b.PerformClick();
                            return;
                        }
                    }
                }
            };
            timer.Start();
            return timer;
        }

        /// <summary>
        /// Encerra a sessão da janela sem confirmação e a esconde. A janela não é descartada: eventos
        /// da conexão que ainda chegam são tratados por ela, como no programa.
        /// </summary>
        public static void Fechar(JanelaPrincipal janela)
        {
            agsXMPP.XmppClientConnection conexao = Campo<agsXMPP.XmppClientConnection>(janela, "Conexao");
            typeof(JanelaPrincipal).GetField("_desconectar", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(janela, true);
            conexao.Close();
            Esperar(() => conexao.XmppConnectionState == agsXMPP.XmppConnectionState.Disconnected, 5000);
            Esperar(() => false, 300);
            janela.Hide();
        }
    }
}
