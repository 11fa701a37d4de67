using System;
using System.IO;
using System.Net;

namespace XMPPClienteRallevia
{
    /// <summary>
    /// Baixa para Documentos\MidaRio as imagens de emojis que o webservice lista (um nome por linha),
    /// só as que ainda não existem.
    /// </summary>
    class Emojis
    {
        const string Servidor = "http://www.mensageiro.example";

        public void baixarEmojis()
        {
            Config config = Config.Instance;
            string pasta = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "MidaRio");
            WebClient client = new WebClient();
            if (config.UsarProxy)
            {
                WebProxy proxy = new WebProxy("http://" + config.ServidorProxy + ":" + config.PortaProxy);
                proxy.UseDefaultCredentials = true;
                if (config.UsuarioProxy != "" && config.SenhaProxy != "")
                    proxy.Credentials = new NetworkCredential(config.UsuarioProxy, config.SenhaProxy);
                client.Proxy = proxy;
            }
            else if (!config.UsarProxyWindows)
            {
                client.Proxy = null;
            }
            Directory.CreateDirectory(pasta);
            string lista = client.DownloadString(Servidor + "/admin/webservice/getemojis");
            foreach (string linha in lista.Split('\n'))
            {
                string nome = Path.GetFileName(linha.Trim());
                if (nome.Length > 0 && !File.Exists(Path.Combine(pasta, nome)))
                    client.DownloadFile(Servidor + "/emojis/" + Uri.EscapeDataString(nome), Path.Combine(pasta, nome));
            }
        }
    }
}
