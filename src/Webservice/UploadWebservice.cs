/*
 * Talks to the messaging web service in three ways: it uploads files, it downloads files into a
 * folder under the user's Personal folder, and it fetches recent chat history on a thread-pool
 * thread. Credentials always come from the shared Webservice instance (its username and getToken),
 * so that instance must already hold a valid session before any call. The constructor sets
 * process-wide TLS options and the proxy taken from Config. Uploads and downloads run
 * asynchronously on the one shared myWebClient, and their results come back through that client's
 * own completion events. History results or errors are delivered only through the BuscaConcluida
 * event.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Windows.Forms;
using System.Text;
using System.Threading;

namespace XMPPClienteRallevia.Webservice
{
    class UploadWebservice
    {

        /// <summary>
        /// Filled from the shared Webservice by buscarEvent just before each history query and
        /// returned by getToken.
        /// </summary>
        private string token;
        public string username;
        private string password;
        /// <summary>
        /// Host for the history endpoint only; uploads go to a separate fixed address.
        /// </summary>
        public string url = "www.messaging-host.example";

        /// <summary>
        /// Shared by sendfile and DownloadFile; a WebClient runs one operation at a time, so
        /// starting a transfer while another is pending throws.
        /// </summary>
        public WebClient myWebClient;
        public Config configuracoes = Config.Instance;
        Webservice webservice;


        private WebProxy myproxy;

        public UploadWebservice()
        {
            // Changes ServicePointManager globally, so it affects every HTTP connection in the
            // process, not just this client.
            setSSLProtocol();

            myWebClient = new WebClient();

            webservice = Webservice.Instance;

            try
            {

                string MyPersonalPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                string path = MyPersonalPath + "\\MidaRio Downloads";
                
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                 
               
                // Three cases: UsarProxy gives an explicit proxy; otherwise, if UsarProxyWindows
                // is false, no proxy is used; otherwise the system default proxy is left in place.
                if (configuracoes.UsarProxy)
                {

                    myproxy = new WebProxy("http://" + configuracoes.ServidorProxy + ":" + configuracoes.PortaProxy);
                    myproxy.UseDefaultCredentials = true;
                    myWebClient.Proxy = myproxy;
                    // Explicit credentials are set only when both user and password are non-empty;
                    // otherwise the proxy keeps the logged-on user's default credentials.
                    if (configuracoes.UsuarioProxy != "" && configuracoes.SenhaProxy != "")
                    {
                        myproxy.Credentials = new NetworkCredential(configuracoes.UsuarioProxy, configuracoes.SenhaProxy);
                    }
                }
                else
                {
                    if (configuracoes.UsarProxyWindows == false)
                    {
                        myWebClient.Proxy = null;
                    }
                }
            }
            catch (Exception erro)
            {
                // A failure in creating the folder or in setting up the proxy is only printed, and
                // the instance is still built with whatever was set before the error.
                Console.WriteLine(erro.Message);
            }
        }

        public string getToken()
        {
            return this.token;
        }

        /// <summary>
        /// The first assignment includes Tls12; if the runtime rejects it, the setter throws and a
        /// second try without Tls12 follows. If that also fails, the error is swallowed and the
        /// earlier protocol setting stays.
        /// </summary>
        public static void setSSLProtocol()
        {
            //http://technet.microsoft.com/en-us/library/security/2868725.aspx#ID0E3BAG

            ServicePointManager.Expect100Continue = true;
            bool tls12supported = false;

            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls12;
                tls12supported = true;
            }
            catch (Exception)
            {
                tls12supported = false;
            }


            if (!tls12supported)
            {
                try
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls;
                }
                catch (Exception) { }
            }

        }

        public void sendfile(string filename, string to)
        {

            

            try
            {
                if (System.IO.File.Exists(filename))
                {
                    // The limit is in bytes: 50,000,000 bytes is allowed, and 50,000,001 is
                    // refused with a message box.
                    long lengh = new FileInfo(filename).Length;

                    if (lengh > 50000000)
                    {
                        MessageBox.Show("Não foi possível enviar o arquivo: Tamanho do arquivo é maior que o permitido (50Mb).");
                        return;
                    }


                    string usernametoken = webservice.username;
                    string tokenusertoken = webservice.getToken();
                    // The JSON is UTF-8 encoded, Base64 encoded, and then stripped of '=' padding
                    // and '/' characters. For example, "ab" gives "YWI=", which becomes "YWI".
                    string jsontoken = "{\"username\":\"" + usernametoken + "\",\"token\":\"" + tokenusertoken + "\"}";
                    byte[] stringToEncode = Encoding.UTF8.GetBytes(jsontoken);
                    string tokenbase64 = System.Convert.ToBase64String(stringToEncode).Replace("=", "");
                    tokenbase64 = tokenbase64.Replace("/", "");


                    string headerString = "token=YOUR_UPLOAD_TOKEN";

                    // These headers and query values are set on the shared client, and WebClient
                    // sends them with every later request it makes.
                    myWebClient.Headers["Authorization"] = headerString;
                    myWebClient.QueryString["jid"] = webservice.username;
                    myWebClient.QueryString["to"] = to;
                    myWebClient.QueryString["token"] = tokenbase64;


                    string httpurlprotocol = "https://fs.messaging-host.example/";

                    Uri address = new Uri(httpurlprotocol);
                    // Returns at once; the file name is passed as the user token, so the upload
                    // completion handler can tell which file finished.
                    myWebClient.UploadFileAsync(address, "POST", filename, filename);

                }
                else
                {
                    MessageBox.Show("Não foi possível abrir o arquivo para envio.");
                }

            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                MessageBox.Show("Não foi possível enviar o arquivo: " + e.Message);
            }

        }

        public void DownloadFile(string fileName, string urldownload)
        {

            try
            {

                string MyPersonalPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                string path = MyPersonalPath + "\\MidaRio Downloads";

                // The base path always ends with a separator, so a sibling such as "...Downloads2"
                // cannot pass the prefix test. A name like "..\x.txt" resolves outside the folder
                // and is refused.
                string basefolder = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string filenamefinal = Path.GetFullPath(path + "\\" + fileName);

                if (!filenamefinal.StartsWith(basefolder, StringComparison.OrdinalIgnoreCase))
                {
                    Console.WriteLine("Nome de arquivo inválido: " + fileName);
                    return;
                }

                string httpurlprotocol = "https://" + urldownload;

                Uri address = new Uri(httpurlprotocol);
                // The original fileName is the user token, so the completion handler receives the
                // name as the caller passed it.
                myWebClient.DownloadFileAsync(address, filenamefinal, fileName);

            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                MessageBox.Show("Não foi possível baixar o arquivo: " + e.Message);
            }
        }
      
        /// <summary>
        /// Creating this field runs the constructor once when the type is initialized, which
        /// applies the folder, proxy and TLS side effects.
        /// </summary>
        private static UploadWebservice _instance = new UploadWebservice();

     


        /// <summary>
        /// Raised on a thread-pool thread, so UI handlers must marshal back to the UI thread
        /// themselves.
        /// </summary>
        public event EventHandler<BuscarMensagensEventArgs> BuscaConcluida;

        protected virtual void OnBuscaConcluida(BuscarMensagensEventArgs e)
        {

            if (BuscaConcluida != null)
                BuscaConcluida(this, e);
        }

        public void buscarEvent(int quantidade, Usuario usuarioremoto)
        {
            // Credentials are copied into fields on the calling thread; the queued worker reads
            // them from the fields.
            username = webservice.username; token = webservice.getToken();


            ThreadPool.QueueUserWorkItem(a =>
            {
                string erroString="";
                try
                {

                    // Start, end and search are always empty and the page is always 0, so only the
                    // counterpart login and the limit vary.
                    string historystart = "";
                    string historyend = "";
                    string historysearch = "";
                    int historypagenumber = 0;



                    // Every value is written as a JSON string; for example, quantidade 20 becomes
                    // "limit":"20".
                    String json = "{\"username\":\"" + this.username + "\",\"token\":\"" + this.token + "\",\"with\":\"" + usuarioremoto.Login + "\"," +
                           "\"start\":\"" + historystart + "\",\"end\":\"" + historyend + "\",\"search\":\"" + historysearch + "\"," +
                           "\"limit\":\"" + quantidade + "\",\"pagenumber\":\"" + historypagenumber + "\"}";

                    byte[] stringToEncode = Encoding.UTF8.GetBytes(json);
                    string tokenbase64 = System.Convert.ToBase64String(stringToEncode).Replace("=", "");
                    tokenbase64 = tokenbase64.Replace("/", "");


                    System.Net.WebClient myWebClient = new System.Net.WebClient();
                    myWebClient.Encoding = System.Text.Encoding.UTF8;

                    String data = myWebClient.DownloadString("https://" + this.url + "/admin/webservice/gethistory/" + this.username + "/" + tokenbase64);


                    bool sucesso = false;
                    // An error is detected by searching the reply text for the known code phrases,
                    // checked in order 001 to 004. An empty reply is reported as "000", and any
                    // other non-empty reply is treated as history JSON.
                    if (data.Length > 0)
                    {

                        



                        if (data.Contains(@"001 - Invalid Username and Password"))
                        {
                            erroString = "001";
                        }
                        else if (data.Contains(@"002 - Invalid token"))
                        {
                            erroString = "002";
                        }
                        else if (data.Contains(@"003 - Invalid input"))
                        {
                            erroString = "003";
                        }
                        else if (data.Contains(@"004 - Invalid caracters"))
                        {
                            erroString = "004";
                        }
                        else
                        {
                            sucesso = true;
                        }
                    }
                    else
                    {
                        erroString = "000";
                    }

                    if (sucesso)
                    {

                        History h = new History();


                        var ms = new MemoryStream(Encoding.UTF8.GetBytes(data));
                        // A reply that contains none of the code phrases but is not valid History
                        // JSON makes ReadObject throw, which lands in the catch below.
                        DataContractJsonSerializer deserializer = new DataContractJsonSerializer(h.GetType());
                        h = deserializer.ReadObject(ms) as History;
                        ms.Close();

                        // with is overwritten with the login that was requested, whatever the
                        // server put there.
                        h.with = usuarioremoto.Login;

                        BuscarMensagensEventArgs e = new BuscarMensagensEventArgs();
                        e.history = h;
                        OnBuscaConcluida(e);

                    }
                    else
                    {

                        BuscarMensagensEventArgs e = new BuscarMensagensEventArgs();
                        // The code is appended directly, so a bad token gives errohistoricorecente
                        // followed by "002".
                        e.error = Textos.errohistoricorecente + erroString;
                        OnBuscaConcluida(e);
                    }

                }
                catch (Exception exc)
                {
                    // Network and deserialization failures also end here; their text is the
                    // exception message, joined to the prefix with a space.
                    erroString = exc.Message;
                    Console.WriteLine(exc.ToString());

                    BuscarMensagensEventArgs e = new BuscarMensagensEventArgs();
                    e.error = Textos.errohistoricorecente+" "+erroString;
                    OnBuscaConcluida(e);
                }
            }, null);



        }

        /// <summary>
        /// Encodes the string as UTF-8, converts those bytes to code page 1252, and decodes the
        /// result as UTF-8.
        /// </summary>
        private string decodeUTF8String(string utf8Str)
        {

            // 1. Interpret this as Latin-1 string
            Encoding latin = Encoding.GetEncoding("ISO-8859-1");

            // 2. Get bytes this way
            Encoding iso = Encoding.GetEncoding(1252);
            Encoding utf8 = Encoding.UTF8;
            byte[] utfBytes = utf8.GetBytes(utf8Str);
            byte[] isoBytes = Encoding.Convert(utf8, iso, utfBytes);

            // 3. Use UTF8 decoder to get true Unicode string
            UTF8Encoding utf8d = new UTF8Encoding();
            string utfString = utf8d.GetString(isoBytes);

            return utfString;

        }

        public static string ToUnixTimestamp(DateTime target)
        {
            // The epoch takes target's Kind, so the subtraction does no time-zone conversion.
            var date = new DateTime(1970, 1, 1, 0, 0, 0, target.Kind);

            // Convert.ToInt64 rounds half to even: 90.5 seconds after the epoch gives 90, and 91.5
            // gives 92.
            var unixTimestamp = System.Convert.ToInt64((target - date).TotalSeconds);

            return unixTimestamp.ToString();
        }

    }

    #region JSONOBJETCT

    /// <summary>
    /// Maps the history JSON. The serializer does not run field initializers, so members missing
    /// from the reply come out null or 0. Internal members are still read because of DataMember.
    /// </summary>
    [DataContract]
    public class History
    {
        [DataMember]
        public List<MessageObj> messages { get; set; }

        [DataMember]
        internal string with = null;

        [DataMember]
        internal string page = null;

        [DataMember]
        internal int pages = 0;

        [DataMember]
        internal int totalmessages = 0;






    }

    /// <summary>
    /// One history entry; readed is a JSON number, and every other member, including when, is kept
    /// as a string.
    /// </summary>
    [DataContract]
    public class MessageObj
    {

        [DataMember]
        internal String id = null;

        [DataMember]
        internal String when = null;

        [DataMember]
        internal String body = null;


        [DataMember]
        internal String from = null;

        [DataMember]
        internal String to = null;


        [DataMember]
        internal int readed = 0;

        [DataMember]
        internal String readed_at = null;

    }

    /// <summary>
    /// buscarEvent sets exactly one of history or error, so handlers can test history for null to
    /// decide which case occurred.
    /// </summary>
    public class BuscarMensagensEventArgs : EventArgs
    {
        public History history { get; set; }
        public String error { get; set; }
    }






    #endregion

}
