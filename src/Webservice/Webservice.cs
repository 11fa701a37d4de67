using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;

namespace XMPPClienteRallevia.Webservice
{
    /// <summary>
    /// Cliente do webservice da empresa: token do usuário, informações de um usuário e a lista de
    /// vcards dos contatos. As respostas chegam por eventos, disparados numa thread de trabalho.
    /// </summary>
    class Webservice
    {
        private static Webservice _instance = new Webservice();
        public static Webservice Instance
        {
            get { return _instance; }
        }

        private string token;
        public string username { get; set; }
        public string url = "www.messaging-host.example";

        public event EventHandler<UserInfoEventArgs> UserInfoEventHandler;
        public event EventHandler<BuscarVcardsEventArgs> BuscaVcardsEventHandler;

        public string getToken()
        {
            return this.token;
        }

        public void getTokenService(string login, string senha)
        {
            try
            {
                string data = chamar("gettoken", login, "{\"username\":\"" + login + "\",\"password\":\"" + senha + "\"}");
                this.token = erro(data) == null ? data.Trim() : null;
            }
            catch (Exception ex)
            {
                this.token = null;
                Console.WriteLine(ex.ToString());
            }
        }

        public void getUserInfoEvent(string jid)
        {
            buscar<UserInfoObj>("getuserinfo", ",\"jid\":\"" + jid + "\"", r => UserInfoEventHandler?.Invoke(this, new UserInfoEventArgs { userInfo = r }));
        }

        public void buscarVcardsEvent()
        {
            buscar<VcardsList>("getvcards", "", r => BuscaVcardsEventHandler?.Invoke(this, new BuscarVcardsEventArgs { vcardsList = r }));
        }

        // Numa thread de trabalho: pede a rota com usuário e token (mais os campos dados) e entrega a resposta
        // lida, ou null num erro, a concluida.
        private void buscar<T>(string rota, string campos, Action<T> concluida) where T : class
        {
            ThreadPool.QueueUserWorkItem(a =>
            {
                T resposta = null;
                try
                {
                    string data = chamar(rota, this.username, "{\"username\":\"" + this.username + "\",\"token\":\"" + this.token + "\"" + campos + "}");
                    if (erro(data) == null)
                        resposta = ler<T>(data);
                    else
                        Console.WriteLine(rota + ": " + data);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
                concluida(resposta);
            }, null);
        }

        // O json vai em base64 no caminho, sem '=' e '/', como em UploadWebservice.buscarEvent
        private string chamar(string rota, string usuario, string json)
        {
            string tokenbase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(json)).Replace("=", "").Replace("/", "");
            WebClient myWebClient = new WebClient();
            myWebClient.Encoding = Encoding.UTF8;
            return myWebClient.DownloadString("https://" + this.url + "/admin/webservice/" + rota + "/" + usuario + "/" + tokenbase64);
        }

        private static string erro(string data)
        {
            if (data.Length == 0)
                return "000";
            foreach (string codigo in new string[] { "001 - ", "002 - ", "003 - ", "004 - " })
            {
                if (data.StartsWith(codigo))
                    return codigo.Substring(0, 3);
            }
            return null;
        }

        private static T ler<T>(string data) where T : class
        {
            using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(data)))
            {
                return new DataContractJsonSerializer(typeof(T)).ReadObject(ms) as T;
            }
        }
    }

    [DataContract]
    public class UserInfoObj
    {
        [DataMember] public string jid;
        [DataMember] public string nome;
        [DataMember] public string setor;
        [DataMember] public string unidade;
        [DataMember] public int acessoremoto;
        [DataMember] public int chamaratencao;
        [DataMember] public int janelafixa;
        [DataMember] public int transferencia;
        [DataMember] public int mensagemglobal;
        [DataMember] public int favoritos;
    }

    [DataContract]
    public class VcardsList
    {
        [DataMember] public List<UserInfoObj> vcards;
    }

    public class UserInfoEventArgs : EventArgs
    {
        public UserInfoObj userInfo;
    }

    public class BuscarVcardsEventArgs : EventArgs
    {
        public VcardsList vcardsList;
    }
}
