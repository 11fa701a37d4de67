using System;
using System.Collections.Generic;
using System.Windows.Forms;
using agsXMPP;
using agsXMPP.protocol.client;

namespace XMPPClienteRallevia
{
    public class JanelaChat : Form
    {
        public JanelaChat(Jid contato, XmppClientConnection conexao, int status, Usuario eu, Usuario remoto, Temas tema, Contatos.ContatosDB contatosDB, bool assinante)
        {
            throw new NotImplementedException("Chat with a contact");
        }

        public void Flash()
        {
            throw new NotImplementedException("Chat with a contact");
        }

        public void NovaMensagem(agsXMPP.protocol.client.Message msg)
        {
            throw new NotImplementedException("Chat with a contact");
        }

        public void NovaMensagemHistorico(agsXMPP.protocol.client.Message msg)
        {
            throw new NotImplementedException("Chat with a contact");
        }

        public void atualizaPermissoes(Usuario usuario)
        {
            throw new NotImplementedException("Chat with a contact");
        }

        public void atualizaUsuarioRemoto(Usuario usuario)
        {
            throw new NotImplementedException("Chat with a contact");
        }

        public Usuario getUsuarioRemoto()
        {
            throw new NotImplementedException("Chat with a contact");
        }

        public void setConectado(bool conectado)
        {
            throw new NotImplementedException("Chat with a contact");
        }
    }
}
