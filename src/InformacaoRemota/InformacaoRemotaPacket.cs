/*
 * Models a custom agsXMPP element, <informacaoremota> in the namespace
 * agsoftware:informacaoremota. Each string property reads or writes the text of one child tag
 * through the Element base class's GetTag and SetTag, so the properties can be set in any order.
 */
using agsXMPP.Xml;
using agsXMPP.Xml.Dom;

namespace XMPPClienteRallevia.InformacaoRemota
{
    class InformacaoRemotaPacket : Element
    {
        /// <summary>
        /// The tag name and namespace are fixed here, so every instance carries the same qualified
        /// element name.
        /// </summary>
        public InformacaoRemotaPacket()
        {
            this.TagName = "informacaoremota";
            this.Namespace = "agsoftware:informacaoremota";
        }

        public string Nome
        {
            get { return GetTag("nome"); }
            // Each setter calls value.ToString(), so assigning null to this or any property below
            // throws a NullReferenceException.
            set { SetTag("nome", value.ToString()); }
        }

        public string Resource
        {
            get { return GetTag("resource"); }
            set { SetTag("resource", value.ToString()); }
        }

        public string Data
        {
            get { return GetTag("data"); }
            set { SetTag("data", value.ToString()); }
        }

        public string IPLocal
        {
            get { return GetTag("iplocal"); }
            set { SetTag("iplocal", value.ToString()); }
        }

        public string IPValido
        {
            get { return GetTag("ipvalido"); }
            set { SetTag("ipvalido", value.ToString()); }
        }

        public string OS
        {
            get { return GetTag("os"); }
            set { SetTag("os", value.ToString()); }
        }

        public string Versao
        {
            get { return GetTag("versao"); }
            set { SetTag("versao", value.ToString()); }
        }

        public string NomeHost
        {
            get { return GetTag("nomehost"); }
            set { SetTag("nomehost", value.ToString()); }
        }

        /// <summary>
        /// Like the other properties, the flag is kept only as text in its child tag, and nothing
        /// here gives meaning to its value.
        /// </summary>
        public string FLAG
        {
            get { return GetTag("flag"); }
            set { SetTag("flag", value.ToString()); }
        }

    }
}
