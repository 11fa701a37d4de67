/*
 * Holds user profile data as an XML element named storage in the ag-software:storage namespace. Id
 * and the properties Nome through Celular read and write child tags, so they travel with the
 * element's XML; the auto-properties from IdUsuario on exist only in the object.
 */
using agsXMPP.Xml.Dom;

namespace XMPPClienteRallevia
{
    public class UsuarioPrivado : agsXMPP.Xml.Dom.Element
    {

        public UsuarioPrivado()
        {
            // Set here so every new instance serializes as a storage element in that namespace,
            // with children added by the setters.
            this.TagName = "storage";
            this.Namespace = "ag-software:storage";

        }

        public int Id
        {
            get { return GetTagInt("id"); }
            // Saved as decimal text, e.g. 42 becomes an id child with text 42.
            set { SetTag("id", value.ToString()); }
        }

        public string Nome
        {
            get { return GetTag("nome"); }
            // A null value throws from ToString before SetTag runs, as in each string setter
            // below.
            set { SetTag("nome", value.ToString()); }
        }


        public string Cidade
        {
            get { return GetTag("cidade"); }
            set { SetTag("cidade", value.ToString()); }
        }

        public string Login
        {
            get { return GetTag("login"); }
            set { SetTag("login", value.ToString()); }
        }

        public string Setor
        {
            get { return GetTag("setor"); }
            set { SetTag("setor", value.ToString()); }
        }

        public string Unidade
        {
            get { return GetTag("unidade"); }
            set { SetTag("unidade", value.ToString()); }
        }

        public string MensagemPessoal
        {
            get { return GetTag("mensagempessoal"); }
            set { SetTag("mensagempessoal", value.ToString()); }
        }

        public string Email
        {
            get { return GetTag("email"); }
            set { SetTag("email", value.ToString()); }
        }

        public string Celular
        {
            get { return GetTag("celular"); }
            set { SetTag("celular", value.ToString()); }
        }

        public int IdUsuario
        {
            get;
            set;
        }
        public int IdUnidade
        {
            get;
            set;
        }
        public string Senha
        {
            get;
            set;
        }
        public int Status
        {
            get;
            set;
        }
        public bool AdminLocal
        {
            get;
            set;
        }
        public bool AdminGlobal
        {
            get;
            set;
        }

    }
}
