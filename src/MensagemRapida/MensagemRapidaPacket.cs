using System;
using agsXMPP.Xml.Dom;

namespace XMPPClienteRallevia.MensagemRapida
{
    class MensagemRapidaPacket : Element
    {
        public MensagemRapidaPacket() : base()
        {
            this.TagName = "mensagemrapida";
            this.Namespace = "elleto:mensagemrapida";
        }

        public String Mensagem
        {
            get { return base.GetTag("mensagem"); }
            set { base.SetTag("mensagem", value.ToString()); }
        }

        public String Assunto
        {
            get { return base.GetTag("assunto"); }
            set { base.SetTag("assunto", value.ToString()); }
        }

        public String Data
        {
            get { return base.GetTag("data"); }
            set { base.SetTag("data", value.ToString()); }
        }

        public String De
        {
            get { return base.GetTag("de"); }
            set { base.SetTag("de", value.ToString()); }
        }
    }
}
