/*
 * Defines a custom XMPP element, tag acessoremoto in namespace elleto:acessoremoto, whose mensagem
 * and ip values are stored as child text elements through the base Element's GetTag and SetTag.
 */
using System;
using agsXMPP.Xml.Dom;
using agsXMPP.Xml;

namespace XMPPClienteRallevia.AcessoRemoto
{
    class AcessoRemotoPacket : Element
    {
        public AcessoRemotoPacket() : base()
        {
            this.TagName = "acessoremoto";
            this.Namespace = "elleto:acessoremoto";
        }

        public String Mensagem
        {
            get
            {
                return base.GetTag("mensagem");
            }

            set
            {
                // Calling ToString on a null value throws here, so Mensagem cannot be cleared by
                // assigning null.
                base.SetTag("mensagem", value.ToString());
            }
        }

        public String IP
        {
            get
            {
                return base.GetTag("ip");
            }

            set
            {
                base.SetTag("ip", value);
            }
        }

   
        
    }
}
