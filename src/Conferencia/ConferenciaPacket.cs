using agsXMPP.Xml.Dom;

namespace XMPPClienteRallevia.Conferencia
{
    class ConferenciaPacket : Element
    {
        public ConferenciaPacket() : base()
        {
            this.TagName = "conferencia";
            this.Namespace = "elleto:conferencia";
        }

        public string Sala { get { return GetTag("sala"); } set { SetTag("sala", value); } }
        public string Nome { get { return GetTag("nome"); } set { SetTag("nome", value); } }
    }
}
