/*
 * Models a quick message as four string properties: Mensagem, De, Assunto and Data. Inheriting a
 * List of its own type makes each instance also a list of further messages, so one object holds
 * one message's fields and a collection at once.
 */
using System.Collections.Generic;

namespace XMPPClienteRallevia.MensagemRapida
{
    class MensagemRapidaObjetoXML : List<MensagemRapidaObjetoXML>
    {
        public string Mensagem
        {
            get {
                
                return mensagem_;
            }
            set {
                mensagem_ = value;
            }
        }

        public string De
        {
            get
            {

                return de_;
            }
            set
            {
                de_ = value;
            }
        }

        public string Assunto
        {
            get
            {

                return assunto_;
            }
            set
            {
                assunto_ = value;
            }
        }

        /// <summary>
        /// Data is a plain string, stored as given and never parsed.
        /// </summary>
        public string Data
        {
            get
            {

                return data_;
            }
            set
            {
                data_ = value;
            }
        }


        private string mensagem_;
        private string de_;
        private string assunto_;
        private string data_;

    }
}
