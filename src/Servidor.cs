using System;

namespace XMPPClienteRallevia
{
    /// <summary>
    /// Marked serializable so BinaryFormatter can persist the connection settings, which it can do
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
