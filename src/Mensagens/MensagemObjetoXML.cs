using System;

namespace XMPPClienteRallevia.Mensagens
{
    /// <summary>
    /// Uma mensagem guardada no arquivo de mensagens do usuário.
    /// </summary>
    public class MensagemObjetoXML
    {
        public string De { get; set; }
        public string Para { get; set; }
        public string Mensagem { get; set; }
        public DateTime Data { get; set; }
    }
}
