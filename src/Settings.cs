/*
 * Holds the client's settings in one shared object, which is created once when the type is first
 * used and reached through Instance. LoadFromFile fills it from a file in the user's Personal
 * folder, and SaveToFile writes it back with DataContractSerializer. On load, the stored values
 * are copied one property at a time into the live object. When there is no file, defaults are
 * written, and when loading fails, defaults are applied. Both passwords are stored encrypted with
 * Windows DPAPI for the current user, so only that user on that machine can read them back.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;



namespace XMPPClienteRallevia
{
    [Serializable]
    public class Config
    {
        /// <summary>
        /// Always returns the one object built by the static field initializer, because the private
        /// constructor allows no other instance.
        /// </summary>
        public static Config Instance
        {
            get
            {
                lock (_lock)
                {
                    return _instance;
                }
            }
        }

        #region Properties

        public List<Servidor> Servidores { get; set; }

        public string[] UsuariosAcessoRemoto { get; set; }

        public string Servidor { get; set; }
        public string Dominio { get; set; }
        public string Idioma { get; set; }
        public int Porta { get; set; }
        public string Usuario { get; set; }
        public string Senha { get; set; }
        public string ServidorAcessoRemoto { get; set; }

        public bool Salvar { get; set; }
        public bool UsarProxyWindows { get; set; }
        public bool UsarProxy { get; set; }
        public string ServidorProxy { get; set; }
        public string PortaProxy { get; set; }

        public string UsuarioProxy { get; set; }
        public string SenhaProxy { get; set; }

        public string Logo { get; set; }
        public string BgColor { get; set; }

        public string ChatFont { get; set; }
        public int ChatFontSize { get; set; }

        public bool Personalizado { get; set; }
        public bool ConectarAutomatico { get; set; }
        public bool MultiplasInstancias { get; set; }
        public bool AceitaAcessoRemoto { get; set; }
        public bool SalvarHistoricoLocal { get; set; }
        public bool Som { get; set; }

        public bool AcessoRemotoAdmin { get; set; }

        public SonsTema TemadeSom { get; set; }

        public Temas Tema { get; set; }

        public int OrdenarListaContatos { get; set; }

        public bool notificarMensagem { get; set; }

        public bool autoArquivar { get; set; }

        public bool autoAceitarArquivo { get; set; }

        public bool ignorarAvisoMensagemGlobal { get; set; }

        public bool mostrarBarraTarefas { get; set; }

        public bool iniciarMaximizado { get; set; }

        public bool listaContatosExpandida { get; set; }

        public bool ignorarAtencao { get; set; }

        #endregion

        public void SaveToFile()
        {
            try
            {
                if (File.Exists(FileName))
                {
                    File.Delete(FileName);
                }

                // CreateNew throws if the file already exists, which is why any old file is
                // deleted just before this.
                using (Stream saveFileStream = File.Open(FileName, FileMode.CreateNew))
                {
                    DataContractSerializer serializer = new DataContractSerializer(typeof(Config));
                    // This writes the shared Instance, not necessarily this object. The two are the
                    // same only when called on Config.Instance. The passwords go to the file
                    // encrypted for the current user.
                    Config gravar = (Config)Instance.MemberwiseClone();
                    gravar.Senha = Protegida(Instance.Senha);
                    gravar.SenhaProxy = Protegida(Instance.SenhaProxy);
                    serializer.WriteObject(saveFileStream, gravar);
                }
            }
            catch (Exception e)
            {
                // Any failure, from the delete, the open or the serializer, is shown to the user
                // with the full exception text and is not rethrown.
                MessageBox.Show("Erro: " + e);
            }

        }

        /// <summary>
        /// Reads into a temporary object and copies each property across, so this object keeps its
        /// own FileName. A property added to the class must also be copied here, or it will not be
        /// restored.
        /// </summary>
        public void LoadFromFile()
        {
            Config Temp = null;
            try
            {
                if (File.Exists(FileName))
                {
                    DataContractSerializer serializer = new DataContractSerializer(typeof(Config));
                    using (Stream readFileStream = File.Open(FileName, FileMode.Open))
                        Temp = (Config)serializer.ReadObject(readFileStream);

                    Servidores = Temp.Servidores;
                    ConectarAutomatico = Temp.ConectarAutomatico;
                    Porta = Temp.Porta;
                    Idioma = Temp.Idioma;
                    Salvar = Temp.Salvar;
                    // If the password was saved as null, Aberta returns null, because the failed
                    // Base64 decode is caught.
                    Senha = Aberta(Temp.Senha);
                    Usuario = Temp.Usuario;
                    Servidor = Temp.Servidor;
                    Dominio = Temp.Dominio;
                    AceitaAcessoRemoto = Temp.AceitaAcessoRemoto;
                    PortaProxy = Temp.PortaProxy;
                    ServidorProxy = Temp.ServidorProxy;
                    SalvarHistoricoLocal = Temp.SalvarHistoricoLocal;
                    Som = Temp.Som;
                    ServidorAcessoRemoto = Temp.ServidorAcessoRemoto;
                    TemadeSom = Temp.TemadeSom;
                    Tema = Temp.Tema;
                    UsuariosAcessoRemoto = Temp.UsuariosAcessoRemoto;
                    MultiplasInstancias = Temp.MultiplasInstancias;
                    UsarProxyWindows = Temp.UsarProxyWindows;
                    UsarProxy = Temp.UsarProxy;
                    UsuarioProxy = Temp.UsuarioProxy;
                    SenhaProxy = Aberta(Temp.SenhaProxy);
                    Personalizado = Temp.Personalizado;
                    Logo = Temp.Logo;
                    BgColor = Temp.BgColor;
                    notificarMensagem = Temp.notificarMensagem;
                    autoArquivar = Temp.autoArquivar;
                    autoAceitarArquivo = Temp.autoAceitarArquivo;
                    OrdenarListaContatos = Temp.OrdenarListaContatos;
                    ignorarAvisoMensagemGlobal = Temp.ignorarAvisoMensagemGlobal;
                    mostrarBarraTarefas = Temp.mostrarBarraTarefas;
                    iniciarMaximizado = Temp.iniciarMaximizado;
                    listaContatosExpandida = Temp.listaContatosExpandida;
                    AcessoRemotoAdmin = Temp.AcessoRemotoAdmin;
                    ignorarAtencao = Temp.ignorarAtencao;

                    // Font values fall back to Verdana at size 13 when the file has none. For
                    // example, a stored ChatFontSize of 0 keeps 13, and an empty ChatFont keeps
                    // Verdana.
                    ChatFont = "Verdana";
                    ChatFontSize = 13;

                    if (Temp.ChatFont != null && Temp.ChatFont.Length > 0)
                        ChatFont = Temp.ChatFont;

                    if (Temp.ChatFontSize > 0)
                        ChatFontSize = Temp.ChatFontSize;
                }
                else
                {
                    // With no file yet, defaults are applied and saved right away, so the next
                    // load finds a file.
                    this.defaultValues();
                    SaveToFile();
                }

                // Covers a file that holds no remote-access server.
                if (ServidorAcessoRemoto == null)
                    ServidorAcessoRemoto = "xmpp.messaging.example";

            }
            catch (Exception e)
            {
                // A corrupt or unreadable file ends here. defaultValues then deletes it, and the
                // next load rewrites it with defaults. Properties already copied before the
                // failure and not set by defaultValues, such as Dominio, Idioma or the proxy
                // fields, keep the copied values.
                Console.WriteLine(e.Message);
                this.defaultValues();
            }
        }

        /// <summary>
        /// Deletes the saved file before resetting, and only logs if the delete fails. Some
        /// properties are not touched here, including Dominio, Idioma, Senha, the proxy settings,
        /// Logo, BgColor, MultiplasInstancias and UsuariosAcessoRemoto. Those keep whatever value
        /// they had, so calling this on a loaded object does not clear them.
        /// </summary>
        public void defaultValues()
        {
            try
            {
                if (File.Exists(FileName))
                    File.Delete(FileName);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            ConectarAutomatico = true;
            Usuario = "Seu login";
            Servidor = "messaging.example";
            Porta = 5222;
            AceitaAcessoRemoto = true;
            Salvar = true;
            SalvarHistoricoLocal = false;
            ServidorAcessoRemoto = "messaging.example";
            TemadeSom = SonsTema.Tradicional;
            Tema = Temas.Azul;
            Som = true;
            notificarMensagem = false;
            autoAceitarArquivo = false;
            autoArquivar = true;
            OrdenarListaContatos = 0;
            ignorarAvisoMensagemGlobal = false;
            mostrarBarraTarefas = true;
            ChatFont = "Verdana";
            ChatFontSize = 13;
            iniciarMaximizado = false;
            listaContatosExpandida = false;
            AcessoRemotoAdmin = true;
            ignorarAtencao = false;

            UsarProxyWindows = false;


            Servidor _serv = new Servidor("xmpp.messaging.example", "xmpp.messaging.example", 5222);

            Servidor _serv2 = new Servidor("xmpp2.messaging.example", "xmpp2.messaging.example", 5222);

            Servidor _serv3 = new Servidor("xmpp3.messaging.example", "xmpp3.messaging.example", 5222);

            // Replaces the list rather than clearing it, so any reference held to the old list no
            // longer reflects the settings.
            Servidores = new List<Servidor>();
            Servidores.Add(_serv);
            Servidores.Add(_serv2);
            Servidores.Add(_serv3);

            if (ServidorAcessoRemoto == null)
                ServidorAcessoRemoto = "xmpp.messaging.example";
        }

        private static string Protegida(string senha)
        {
            // Null stays null. Any other text is turned into UTF-8 bytes, encrypted for the
            // current Windows user with no extra entropy, and returned as Base64, so it can be
            // stored as a string.
            return senha == null ? null : Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(senha), null, DataProtectionScope.CurrentUser));
        }

        /// <summary>
        /// A password that does not decrypt is kept as it is, as files saved before the encryption hold it.
        /// </summary>
        private static string Aberta(string senha)
        {
            try
            {
                // Reverses Protegida with the same null entropy and scope. A value written by
                // another Windows user fails here and comes back unchanged.
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(senha), null, DataProtectionScope.CurrentUser));
            }
            catch (Exception)
            {
                return senha;
            }
        }

        #region constructors
        /// <summary>
        /// Only the static field calls this, and it runs before any load. It gives an empty server
        /// list and fixes the file path under the current user's Personal folder.
        /// </summary>
        private Config()
        {

            Servidores = new List<Servidor>();

            string docPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            FileName = docPath + "\\MidaRioConfig.bin";
        }

        #endregion

        /// <summary>
        /// Built during static initialization, before any call to Instance, so the lock there only
        /// guards reading an already set reference.
        /// </summary>
        private static Config _instance = new Config();
        private static Object _lock = new Object();

        private string FileName;
    }

    class Log
    {
    }
}
