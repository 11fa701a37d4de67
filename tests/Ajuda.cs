using System;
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

        /// <summary>Digita login e senha e clica OK, como o usuário; espera a árvore de contatos.</summary>
        public static JanelaPrincipal Logar(string login, string senha, bool esperarArvore = true)
        {
            JanelaPrincipal janela = Abrir();
            Campo<TextBox>(janela, "textBox1").Text = login;
            Campo<TextBox>(janela, "textBox2").Text = senha;
            Campo<ComboBox>(janela, "comboBox1").SelectedItem = null;
            Campo<CheckBox>(janela, "checkBox2").Checked = false;
            Config.Instance.Porta = Porta;
            Chamar(janela, "OK_Click", janela, EventArgs.Empty);
            if (esperarArvore && !Esperar(() => Campo<Panel>(janela, "panel3").Visible && Campo<TreeView>(janela, "TreeView1").Visible))
                throw new TimeoutException("login de " + login + " não terminou");
            return janela;
        }

        /// <summary>
        /// Enquanto ativo, responde cada MessageBox aberta clicando o botão da resposta dada.
        /// Devolve o timer, que o teste para com Stop(); os textos mostrados ficam em vistas.
        /// </summary>
        public static Timer Responder(DialogResult resposta, System.Collections.Generic.List<string> vistas = null)
        {
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // Mono: a MessageBox+MessageBoxForm whose text is drawn (field msgbox_text) and whose buttons carry
                // the answer in their text ("Yes", "No", "OK"), not in DialogResult.
                foreach (Form f in new System.Collections.Generic.List<Form>(System.Linq.Enumerable.Cast<Form>(Application.OpenForms)))
                {
                    if (!f.GetType().Name.Contains("MessageBox"))
                        continue;
                    if (vistas != null)
                        vistas.Add(Campo<string>(f, "msgbox_text"));
                    foreach (Control c in f.Controls)
                    {
                        Button b = c as Button;
                        if (b != null && (b.DialogResult == resposta || b.Text == resposta.ToString()))
                        {
                            b.PerformClick();
                            return;
                        }
                    }
                }
            };
            timer.Start();
            return timer;
        }

        public static void Fechar(JanelaPrincipal janela)
        {
            typeof(JanelaPrincipal).GetField("_desconectar", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(janela, true);
            agsXMPP.XmppClientConnection conexao = Campo<agsXMPP.XmppClientConnection>(janela, "Conexao");
            bool fechada = false;
            conexao.OnClose += s => fechada = true;
            conexao.Close();
            conexao.SocketDisconnect();
            // OnClose chega pela thread de leitura e faz BeginInvoke na janela: ela só é descartada depois.
            Esperar(() => fechada, 5000);
            janela.Dispose();
            Application.DoEvents();
        }
    }
}
