using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using XMPPClienteRallevia.Contatos;

namespace XMPPClienteRallevia.Mensagens
{
    /// <summary>
    /// Mensagens guardadas do usuário em Personal\ChatSeguro\Mensagens_&lt;usuario&gt;.xml.
    /// </summary>
    class MensagemArmazenagem
    {
        public string usuario;

        public List<MensagemObjetoXML> listademensagens { get; set; }

        public void LoadFromFile()
        {
            string fileName = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\ChatSeguro\\Mensagens_" + this.usuario + ".xml";
            listademensagens = new List<MensagemObjetoXML>();
            if (File.Exists(fileName))
            {
                using (FileStream fs = new FileStream(fileName, FileMode.Open))
                {
                    listademensagens = (List<MensagemObjetoXML>)new XmlSerializer(typeof(List<MensagemObjetoXML>)).Deserialize(fs);
                }
            }
        }

        /// <summary>
        /// A conversa entre de e para não foi arquivada (segundo ContatosDB, pelo contato que não é o usuário).
        /// </summary>
        public bool hasNaoArquivada(string de, string para)
        {
            ContatosDB contatosDB = ContatosDB.Instance;
            contatosDB.usuario = this.usuario;
            if (contatosDB.contatos == null)
                contatosDB.LoadFromFile();
            return contatosDB.hasNaoArquivada(de == this.usuario ? para : de);
        }
    }
}
