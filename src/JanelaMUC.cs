using System;
using System.Collections.Generic;
using System.Windows.Forms;
using agsXMPP;
using agsXMPP.protocol.client;

namespace XMPPClienteRallevia
{
    class JanelaMUC : Form
    {
        public JanelaMUC(XmppClientConnection conexao, Jid meuJid, agsXMPP.protocol.client.Message msg)
        {
            throw new NotImplementedException("Conferences");
        }

        public JanelaMUC(XmppClientConnection conexao, Jid meuJid, Jid sala, Dictionary<string, Usuario> usuarios, string nome, Usuario usuario)
        {
            throw new NotImplementedException("Conferences");
        }

        public JanelaMUC(XmppClientConnection conexao, Jid meuJid, Dictionary<string, Usuario> usuarios, Dictionary<string, Jid> usuariosJid, Usuario usuario)
        {
            throw new NotImplementedException("Conferences");
        }

        public event EventHandler<ConferenceRemovedEventArgs> ConferenceRemoved;
        public event EventHandler<ConferenceNameAddedEventArgs> ConferenceNameAdded;

        public bool suspendComputer { set { throw new NotImplementedException("Conferences"); } }
        public bool janelaFixa { set { throw new NotImplementedException("Conferences"); } }

        public void notificar(agsXMPP.protocol.client.Message msg)
        {
            throw new NotImplementedException("Conferences");
        }

        public void setConectado(bool conectado)
        {
            throw new NotImplementedException("Conferences");
        }

        public string getConferenceName()
        {
            throw new NotImplementedException("Conferences");
        }

        public string getConferenceJid()
        {
            throw new NotImplementedException("Conferences");
        }
    }
}
