/*
 * Negotiates a remote desktop session over an XMPP connection using a custom packet that carries a
 * command word and an IP address. One constructor sends "REQ" to a contact and records that
 * contact's bare JID in a static pending set. The other constructor handles an incoming packet. It
 * answers "REQ" with "REQOK" or "REQN", and on any reply it clears the pending entry. A "REQOK"
 * starts the viewing side only if a matching request is still pending, while the accepting side
 * starts the sharing side that forwards a local VNC server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using agsXMPP;
using agsXMPP.protocol.client;
using System.Windows.Forms;
using agsXMPP.Xml.Dom;
using agsXMPP.Xml;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace XMPPClienteRallevia.AcessoRemoto
{
    using Message = agsXMPP.protocol.client.Message;
    class AcessoRemoto
    {
        private XmppClientConnection conexao;
        private agsXMPP.Jid jid;
        private List<String> UsuariosLiberados = new List<String>();
        private Config configuracoes = Config.Instance;
        /// <summary>
        /// Shared by all instances and keyed case-insensitively by bare JID, so a reply handled by
        /// a new instance can match the request sent by an earlier one. Every access locks the set
        /// itself.
        /// </summary>
        private static readonly HashSet<string> SolicitacoesPendentes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public AcessoRemoto(XmppClientConnection conexao, agsXMPP.Jid jid, String ip)
        {
            adicionarUsuariosLiberados();
            this.conexao = conexao;
            this.jid = jid;
            AcessoRemotoPacket texto = new AcessoRemotoPacket();
            texto.Mensagem = "REQ";
            texto.IP = ip;
            Message msg = new Message();
            msg.To = jid;
            msg.AddChild(texto);
            // The entry is recorded before the message is sent, so even a very fast reply finds
            // it.
            lock (SolicitacoesPendentes)
            {
                SolicitacoesPendentes.Add(jid.Bare);
            }
            conexao.Send(msg);
        }

        /// <summary>
        /// Returns true only when the user was pending, and a null name returns false. Removal
        /// consumes the entry, so a second "REQOK" from the same user starts no client.
        /// </summary>
        private static bool removerSolicitacaoPendente(string usuario)
        {
            lock (SolicitacoesPendentes)
            {
                return usuario != null && SolicitacoesPendentes.Remove(usuario);
            }
        }

        public AcessoRemoto(XmppClientConnection conexao, Message msg)
        {
            adicionarUsuariosLiberados();
            this.conexao = conexao;
            AcessoRemotoPacket texto = msg.SelectSingleElement(typeof(AcessoRemotoPacket)) as AcessoRemotoPacket;          
            string ipRemoto = texto.IP;
            // The command checks are separate ifs, but the strings differ, so at most one branch
            // runs per message.
            if (texto.Mensagem.Equals("REQ"))
            {
                // Matching uses the bare JID, so "ana@server/home" matches a configured
                // "ana@server". Both this branch and the dialog branch send the same "REQOK" with
                // this machine's IPv4 address and start the sharing side.
                if (configuracoes.AceitaAcessoRemoto && UsuariosLiberados.Contains(msg.From.Bare))
                {
                    AcessoRemotoPacket resposta = new AcessoRemotoPacket();
                    resposta.Mensagem = "REQOK";
                    resposta.IP = LocalIPAddress();
                    Message msg2 = new Message();
                    msg2.To = msg.From;
                    msg2.AddChild(resposta);
                    conexao.Send(msg2);
                    startServer();
                }
                else if (MessageBox.Show(msg.From.Bare + " (" + ipRemoto + ") deseja acessar remotamente o seu sistema.", "SIC - Confirmar", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    AcessoRemotoPacket resposta = new AcessoRemotoPacket();
                    resposta.Mensagem = "REQOK";
                    resposta.IP = LocalIPAddress();
                    Message msg2 = new Message();
                    msg2.To = msg.From;
                    msg2.AddChild(resposta);
                    conexao.Send(msg2);
                    startServer();
                }
                else
                {
                    // A refusal still carries the local IP in its reply.
                    AcessoRemotoPacket resposta = new AcessoRemotoPacket();
                    resposta.Mensagem = "REQN";
                    resposta.IP = LocalIPAddress();
                    Message msg2 = new Message();
                    msg2.To = msg.From;
                    msg2.AddChild(resposta);
                    conexao.Send(msg2);
                }
            }
            if (texto.Mensagem.Equals("REQOK"))
            {
                // A "REQOK" from someone never asked, or already handled, is ignored.
                if (removerSolicitacaoPendente(msg.From.Bare))
                {
                    Console.WriteLine("USUARIO ACEITOU ACESSO REMOTO");
                    startClient(ipRemoto, msg.From.Bare);
                }
            }
            if (texto.Mensagem.Equals("REQN"))
            {
                removerSolicitacaoPendente(msg.From.Bare);
                Console.WriteLine("USUARIO REJEITOU ACESSO REMOTO");
                MessageBox.Show("Usuário recusou o acesso remoto.");
            }
            // "REQO" is only received here and is never sent by this class.
            if (texto.Mensagem.Equals("REQO"))
            {
                removerSolicitacaoPendente(msg.From.Bare);
                Console.WriteLine("USUARIO JÁ ESTA EM UMA CONEXAO");
            }
        }

        public void startClient(string ip, string idremoto)
        {   
            // Identifies the session on the relay by our bare JID plus the peer's, then the
            // connection's threads carry the traffic.
            ServidorVNC.UserId user = new ServidorVNC.UserId();
            user.UserName = conexao.MyJID.Bare;
            user.RemoteUserName = idremoto;
            user.Password = "RELAY_PASSWORD_PLACEHOLDER";
            user.Porta = 3000;
            user.HostName = "relay.example";

            ServidorVNC.Conexao cliente = new ServidorVNC.Conexao();
            cliente.userid = user;
            cliente.iniciaThreads();
        }

        public void startServer()
        {
            ClienteVNC.UserId user = new ClienteVNC.UserId();
            user.UserName = conexao.MyJID.Bare;
            user.Password = "RELAY_PASSWORD_PLACEHOLDER";
            user.Porta = 3000;
            user.HostName = "relay.example";
            user.IPVNC = "127.0.0.1";
            user.PortaVNC = 5900;

            ClienteVNC.Conexao server = new ClienteVNC.Conexao();
            server.userid = user;
            server.iniciaThreads();
        }
        
        public void adicionarUsuariosLiberados()
        {
            // Any exception while reading the configuration stops the copy early. Users not yet
            // copied then go through the confirmation dialog.
            try
            {
                if (configuracoes.UsuariosAcessoRemoto != null)
                {
                    foreach (string usuarios in configuracoes.UsuariosAcessoRemoto)
                    {                    
                            UsuariosLiberados.Add(usuarios);
                    }
                }     
            }
            catch (Exception) { }
        }

        public string LocalIPAddress()
        {
            IPHostEntry host;
            string localIP = null;
            host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (IPAddress ip in host.AddressList)
            {
                if (ip.AddressFamily.ToString() == "InterNetwork")
                {
                    localIP = ip.ToString();
                }
            }
            return localIP;
        }
    }
}
