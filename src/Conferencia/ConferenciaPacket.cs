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
    }
}
