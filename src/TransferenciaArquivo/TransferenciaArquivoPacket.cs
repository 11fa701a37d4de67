using System;
using agsXMPP.Xml.Dom;

namespace XMPPClienteRallevia.TransferenciaArquivo
{
    class TransferenciaArquivoPacket : Element
    {
        public TransferenciaArquivoPacket() : base()
        {
            this.TagName = "transferenciaarquivo";
            this.Namespace = "elleto:transferenciaarquivo";
        }

        public String Mensagem
        {
            get { return base.GetTag("mensagem"); }
            set { base.SetTag("mensagem", value.ToString()); }
        }

        public String NomeArquivo
        {
            get { return base.GetTag("nomearquivo"); }
            set { base.SetTag("nomearquivo", value.ToString()); }
        }

        public String Tamanho
        {
            get { return base.GetTag("tamanho"); }
            set { base.SetTag("tamanho", value.ToString()); }
        }

        public String IP
        {
            get { return base.GetTag("ip"); }
            set { base.SetTag("ip", value); }
        }
    }
}
