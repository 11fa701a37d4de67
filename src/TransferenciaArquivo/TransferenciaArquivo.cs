/*
 * Negotiates a file transfer between two XMPP contacts by attaching a custom packet to chat
 * messages. The sending constructor sends REQ and records a pending request. The receiving
 * constructor acts on the packet's Mensagem value. On REQ it asks the user, then replies REQOK
 * with a local IPv4 address or replies REQN. On REQOK it opens the client window only for a
 * matching pending request, and on REQN it reports the refusal.
 */
using System;
using System.Collections.Generic;
using agsXMPP;
using agsXMPP.protocol.client;
using System.Net;
using System.Windows.Forms;
using XMPPClienteRallevia.TransferenciaArquivo.TAServidor;
using XMPPClienteRallevia.TransferenciaArquivo.TACliente;

namespace XMPPClienteRallevia.TransferenciaArquivo
{
    using Message = agsXMPP.protocol.client.Message;
    class TransferenciaArquivo
    {
        private XmppClientConnection conexao;
        private Jid jid;
        private Config configuracoes = Config.Instance;
        /// <summary>
        /// Static and locked, so every instance shares it; REQ adds an entry and REQOK consumes it.
        /// </summary>
        private static readonly HashSet<string> pedidosPendentes = new HashSet<string>();

        private static string ChavePedido(Jid jid, string nomearquivo)
        {
            // Lowercasing the bare JID drops the resource and letter case, so "Ana@Host/pc" with
            // "a.txt" gives "ana@host\na.txt".
            string contato = (jid == null || jid.Bare == null) ? "" : jid.Bare.ToLowerInvariant();
            return contato + "\n" + nomearquivo;
        }

        //Usado quando quer mandar algum arquivo
        public TransferenciaArquivo(XmppClientConnection conexao, Jid jid, string nomearquivo, string tamanho)
        {
            this.conexao = conexao;
            this.jid = jid;

            TransferenciaArquivoPacket pacote = new TransferenciaArquivoPacket();
            pacote.Mensagem = "REQ";
            pacote.NomeArquivo = nomearquivo;
            pacote.Tamanho = tamanho;

            lock (pedidosPendentes)
            {
                // The key is stored before sending, so even a fast reply finds it; sending the
                // same file twice leaves one entry.
                pedidosPendentes.Add(ChavePedido(jid, nomearquivo));
            }

            Message mensagem = new Message();
            mensagem.To = jid;
            mensagem.AddChild(pacote);
            conexao.Send(mensagem);

        }

        //Usado quando recebe uma mensagem requisitando transferencia de arquivo
        public TransferenciaArquivo(XmppClientConnection conexao, Message msg)
        {
            this.conexao = conexao;
            TransferenciaArquivoPacket pacote = msg.SelectSingleElement(typeof(TransferenciaArquivoPacket)) as TransferenciaArquivoPacket;

            if (pacote.Mensagem.Equals("REQ"))
            {
                if (MessageBox.Show("Deseja aceitar o arquivo " + pacote.NomeArquivo + " de " + msg.From.Bare + " ?", "SIC - Confirmar", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {

                    TransferenciaArquivoPacket p = new TransferenciaArquivoPacket();
                    p.Mensagem = "REQOK";
                    p.NomeArquivo = pacote.NomeArquivo;
                    p.Tamanho = pacote.Tamanho;

                    Message mensagem = new Message();
                    mensagem.To = msg.From;
                    // The IP travels in REQOK; the requester's client window uses it while this
                    // side opens the server window.
                    p.IP = LocalIPAddress();
                    mensagem.AddChild(p);
                    conexao.Send(mensagem);
                    JanelaTAServidor janela = new JanelaTAServidor();
                    janela.Visible = true;
                }
                else
                {
                    TransferenciaArquivoPacket p = new TransferenciaArquivoPacket();
                    p.Mensagem = "REQN";
                    Message mensagem = new Message();
                    mensagem.To = msg.From;
                    mensagem.AddChild(p);
                    conexao.Send(mensagem);

                }
            }
            if (pacote.Mensagem.Equals("REQOK")) // pessoa q requisitou o arquivo
            {
                bool pedidoEnviado;
                lock (pedidosPendentes)
                {
                    // Remove is true only the first time, so a repeated or unrequested REQOK from
                    // that contact and file opens nothing.
                    pedidoEnviado = pedidosPendentes.Remove(ChavePedido(msg.From, pacote.NomeArquivo));
                }
                if (pedidoEnviado)
                {
                    JanelaTACliente janela = new JanelaTACliente(pacote.NomeArquivo,pacote.IP);
                    janela.Visible = true;
                }

            }
            if (pacote.Mensagem.Equals("REQN"))
            {
                MessageBox.Show("Usuário recusou o envio de arquivo");
            }
        }

        public String LocalIPAddress()
        {
            IPHostEntry host;
            String localIP = null;
            host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (IPAddress ip in host.AddressList)
            {
                // "InterNetwork" means IPv4; the loop keeps the last IPv4 address and returns null
                // if there is none.
                if (ip.AddressFamily.ToString() == "InterNetwork")
                {
                    localIP = ip.ToString();
                }
            }
            return localIP;
        }
    }
}
