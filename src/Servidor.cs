using System;

namespace XMPPClienteRallevia
{
    /// <summary>
    /// Marked serializable so DataContractSerializer can persist it in the settings (Config), which it can do
    /// without a parameterless constructor.
    /// </summary>
    [Serializable()]
    public class Servidor
    {
        public string IP
        {
            get;
            set;
        }

        public string Dominio
        {
            get;
            set;
        }

        public int Porta
        {
            get;
            set;
        }
        /// <summary>
        /// Values are stored as given, with no checks.
        /// </summary>
        public Servidor(string Servidor, string Dominio, int Porta)
        {
            this.IP = Servidor;
            this.Dominio = Dominio;
            this.Porta = Porta;

        }


    }
}
