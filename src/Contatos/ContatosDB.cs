/*
 * Keeps a per-user contact list in memory and stores it as XML in a ChatSeguro folder under the
 * user's Personal folder, in a file named after usuario. Callers reach the single shared instance
 * through Instance. adicionarContato and hasContato load the list on first use, while
 * excluirContato, hasNaoArquivada and setNaoArquivada expect it to be loaded already. Every change
 * is written back by SaveToFile, which rebuilds the file path from usuario, so usuario must be set
 * before any load or save. A file that fails to deserialize is moved aside by repararArquivoXML
 * and rewritten from the list in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Forms;
using agsXMPP;
using agsXMPP.Xml;
using agsXMPP.protocol;
using agsXMPP.protocol.x;
using agsXMPP.protocol.iq.roster;
using agsXMPP.protocol.client;
using agsXMPP.protocol.iq.disco;


namespace XMPPClienteRallevia.Contatos
{
    /// <summary>
    /// One contact entry; the attributes fix the XML element names that SaveToFile and LoadFromFile
    /// use for each field.
    /// </summary>
    public class Contato
    {

        private string jid_;

        [System.Xml.Serialization.XmlElementAttribute("Jid")]
        public string Jid
        {
            get { return this.jid_; }
            set { this.jid_ = value; }
        }

        private string nome_;

        [System.Xml.Serialization.XmlElementAttribute("Nome")]
        public string Nome
        {
            get { return this.nome_; }
            set { this.nome_ = value; }
        }

        /// <summary>
        /// True when the contact is not archived; adicionarContato sets it to true and
        /// setNaoArquivada changes it.
        /// </summary>
        private bool nao_arquivada_;

        [System.Xml.Serialization.XmlElementAttribute("NaoArquivada")]
        public bool NaoArquivada
        {
            get { return this.nao_arquivada_; }
            set { this.nao_arquivada_ = value; }
        }
    }


    public class ContatosDB
    {
        public string usuario;

        /// <summary>
        /// Full path of the XML file, rebuilt from usuario at the start of SaveToFile, LoadFromFile
        /// and repararArquivoXML.
        /// </summary>
        private string FileName;

        public ContatosDB()
        {
            string documentos = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            // The static _instance initializer runs this constructor before usuario can be
            // assigned, so this path ends in Contacts_.xml; the file methods rebuild it later.
            this.FileName = documentos + "\\ChatSeguro\\Contacts_" + this.usuario + ".xml";
            try
            {
                string directory = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\ChatSeguro";
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory); // Create folder
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        //Singleton
         public static ContatosDB _instance = new ContatosDB();
         public static object _lock = new object();
         /// <summary>
         /// The lock only guards reading the reference; the instance is created once by the static
         /// initializer, and the list itself is not locked.
         /// </summary>
         public static ContatosDB Instance
         {
             get
             {
                 lock (_lock)
                 {
                     return _instance;
                 }
             }
         }

        public List<Contato> contatos { get; set; }

         // Store the objects in a file
         public void SaveToFile()
         {
             string documentos = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
             this.FileName = documentos + "\\ChatSeguro\\Contacts_" + this.usuario + ".xml";

             try
             {
                string directory = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\ChatSeguro";
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory); // Create folder
                }

                // The old file is deleted first because FileMode.CreateNew throws if the file
                // exists; any failure, including a failed delete, is shown in a message box and
                // leaves contatos unchanged in memory.
                if (File.Exists(FileName)) File.Delete(FileName);

                XmlSerializer s = new XmlSerializer(typeof(List<Contato>));
                using (FileStream fs = new FileStream(FileName, FileMode.CreateNew))
                {
                    s.Serialize(fs, this.contatos);
                    fs.Close();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Erro salvando mensagem: " + e.Message);
            }
         }

        internal void adicionarContato(string jid)
        {
            // Loads lazily so that the duplicate check below sees the stored list.
            if (contatos == null)
            {
                this.LoadFromFile();
            }
            // A new contact starts unarchived and with no Nome; if the jid is already present,
            // every matching entry is marked unarchived instead of a duplicate being added.
            Contato tmpcontato = new Contato();
            tmpcontato.Jid = jid;
            tmpcontato.NaoArquivada = true;
            if (!this.hasContato(jid))
            {
                this.contatos.Add(tmpcontato);
            }
            else
            {
                for (int i = contatos.Count - 1; i >= 0; i--)
                {
                    if (contatos[i].Jid == jid)
                    {
                        contatos[i].NaoArquivada = true;
                    }
                }   
            }
            // Saves even when nothing changed, for example when an existing contact was already
            // unarchived.
            this.SaveToFile();
        }

        public bool hasContato(string jid)
        {
            if (contatos == null)
            {
                this.LoadFromFile();
            }
            // Linear scan comparing jid strings with ==, which is exact and case-sensitive.
            for (int i = contatos.Count - 1; i >= 0; i--)
            {
                if (contatos[i].Jid == jid)
                {
                    return true;
                }
            }
            return false;
        }

        public void excluirContato(string jid)
        {
            try {
                // Walks backwards so RemoveAt does not shift entries still to be checked, which
                // removes every entry for the jid; if contatos was never loaded, the exception
                // ends in the message box below.
                for (int i = contatos.Count - 1; i >= 0; i--)
                {
                    if (contatos[i].Jid == jid)
                    {
                        this.contatos.RemoveAt(i);
                    }
                }
                this.SaveToFile();
            }
            catch (Exception e)
            {
                MessageBox.Show("Erro excluindo contatodb: " + e.Message);
            }
        }

        public bool hasNaoArquivada(string jid)
        {
            // Does not load the list, so contatos must already be set; returns true only if some
            // entry for jid is unarchived.
            for (int i = contatos.Count - 1; i >= 0; i--)
            {
                if (contatos[i].Jid == jid && contatos[i].NaoArquivada)
                {
                    return true;
                }
            }
            return false;
        }

        public void setNaoArquivada(string jid, bool opt)
        {
            try
            {
                // Updates every entry with this jid; an unknown jid changes nothing, but the file
                // is still rewritten.
                for (int i = contatos.Count - 1; i >= 0; i--)
                {
                    if (contatos[i].Jid == jid)
                    {
                        contatos[i].NaoArquivada = opt;
                    }
                }
                this.SaveToFile();
            }
            catch (Exception e)
            {
                MessageBox.Show("Erro salvando config contatodb: " + e.Message);
            }
        }

        // Load the objects from a file
        public void LoadFromFile()
        {
            string documentos = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            this.FileName = documentos + "\\ChatSeguro\\Contacts_" + this.usuario + ".xml";
            
            XmlSerializer s = new XmlSerializer(typeof(List<Contato>));
            List<Contato> tmpcontatos = null;
            try
            {
                // A missing file is not an error: the user starts with an empty list, which is not
                // saved until something changes.
                if (File.Exists(FileName))
                {
                    using (FileStream fs = new FileStream(FileName, FileMode.Open))
                    {
                        tmpcontatos = (List<Contato>)s.Deserialize(fs);
                        this.contatos = tmpcontatos;
                        fs.Close();
                    }
                }
                else
                {
                    this.contatos = new List<Contato>();
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show("Erro carregando o arquivo de contatos: " + ex.Message);
                // A file that fails to parse is replaced by whatever contatos holds now: the
                // previous list, or an empty one on a first load.
                if (this.contatos == null)
                    this.contatos = new List<Contato>();
                this.repararArquivoXML();
            }
        }

        public void repararArquivoXML()
        {
            string documentos = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            this.FileName = documentos + "\\ChatSeguro\\Contacts_" + this.usuario + ".xml";
            string directory = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\ChatSeguro";
            try
            {
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory); // Create folder
                }

                // Moves the unreadable file aside (kept as .bak) so SaveToFile writes a fresh one;
                // a file that cannot be copied, such as a locked one, is left in place.
                if (File.Exists(FileName))
                {
                    // Overwrites any earlier .bak, so only the most recent unreadable file is
                    // kept.
                    File.Copy(FileName, FileName + ".bak", true);
                    File.Delete(FileName);
                }
                // Writes contatos as it stands in memory, leaving a valid file in place of the
                // broken one.
                this.SaveToFile();
            }
            catch (Exception e)
            {
                MessageBox.Show("Erro no arquivo de contatos: " + e.Message);
            }
        }
    }
}
