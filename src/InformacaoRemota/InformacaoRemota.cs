using System;
using System.Net;
using System.Net.Sockets;
using agsXMPP;
using agsXMPP.protocol.client;

namespace XMPPClienteRallevia.InformacaoRemota
{
    /// <summary>
    /// Handles a received InformacaoRemotaPacket. FLAG "REQ" asks for this machine's information, which is sent
    /// back to the sender in a packet with FLAG "RESP"; an answer is only written to the console.
    /// </summary>
    class InformacaoRemota
    {
        public const string Pedido = "REQ";
        public const string Resposta = "RESP";

        public InformacaoRemota(XmppClientConnection conexao, Message msg)
        {
            InformacaoRemotaPacket pacote = msg.SelectSingleElement(typeof(InformacaoRemotaPacket)) as InformacaoRemotaPacket;
            if (pacote.FLAG == Resposta)
            {
                Console.WriteLine("INFORMACAO REMOTA DE " + msg.From + ": " + pacote.NomeHost + " " + pacote.IPLocal + " " + pacote.OS);
                return;
            }
            if (pacote.FLAG != Pedido)
                return;

            InformacaoRemotaPacket info = new InformacaoRemotaPacket();
            info.Nome = Environment.UserName;
            info.Resource = conexao.MyJID.Resource;
            info.Data = DateTime.Now.ToString();
            info.IPLocal = IPLocal();
            info.OS = Environment.OSVersion.ToString();
            info.Versao = System.Windows.Forms.Application.ProductVersion;
            info.NomeHost = Dns.GetHostName();
            info.FLAG = Resposta;
            Message resposta = new Message();
            resposta.To = msg.From;
            resposta.AddChild(info);
            conexao.Send(resposta);
        }

        /// <summary>The last IPv4 address listed for this host, as AcessoRemoto.LocalIPAddress; empty when none.</summary>
        private static string IPLocal()
        {
            string ip = "";
            foreach (IPAddress endereco in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
            {
                if (endereco.AddressFamily == AddressFamily.InterNetwork)
                    ip = endereco.ToString();
            }
            return ip;
        }
    }
}
