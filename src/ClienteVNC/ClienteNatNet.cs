using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Net;
using System.Timers;

namespace ClienteVNC
{
    class ClienteNatNet
    {

        int Porta;
        IPAddress IP;
        string HostName;
        string Username;
        string Password;

        private TcpClient tcpClient;
        private NetworkStream clientStream;

        private Conexao conexao;
        public bool onTunnel;

        private System.Timers.Timer keepalive;

        public ClienteNatNet(Conexao conexao, UserId userid)
        {
            this.conexao = conexao;
            this.conexao.clientenatnet = this;

            this.Porta = userid.Porta;
            this.HostName = userid.HostName;
            this.IP = userid.IP;
            this.Username = userid.UserName;
            this.Password = userid.Password;

            keepalive = new System.Timers.Timer();
            keepalive.Elapsed += new ElapsedEventHandler(eventoKeepAlive);
            keepalive.Interval = 10000;

            if (conectar())
            {
                if (autenticar())
                {
                    if (pedidoConexao())
                    {
                        conexao.iniciaThreadVNC();
                        onTunnel = true;
                        this.RecebePacotes();

                    }
                }
                this.close();
            }
            
        }

        public bool conectar()
        {
            try
            {
                this.tcpClient = new System.Net.Sockets.TcpClient(HostName, Porta);
                tcpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, 10);
                this.clientStream = tcpClient.GetStream();
                Console.WriteLine("Conectado ao NatNet.");
                tcpClient.ReceiveTimeout = 60000;
                tcpClient.SendTimeout = 60000;

                return true;
            }
            catch (System.Net.Sockets.SocketException)
            {
                Console.WriteLine("Não foi possível conectar-se ao NatNet.");
                conexao.fecharThreads();
                return false;
            }
        }

        public bool autenticar()
        {
            byte[] inStream = new byte[1024];
            int numOfBytesRead = this.clientStream.Read(inStream, 0, 1024);

            //Envia username e senha
            string sendString = "AUTH natnet " + Password + " " + Username;
            byte[] outStream = new byte[2048];
            outStream = System.Text.Encoding.ASCII.GetBytes(sendString);
            this.enviarPacote(outStream, outStream.Length);

            //Recebe autenticacao
            inStream = new byte[1024];
            numOfBytesRead = this.clientStream.Read(inStream, 0, 1024);
            ASCIIEncoding encoder = new ASCIIEncoding();
            string receive = encoder.GetString(inStream, 0, numOfBytesRead);
            
            if (receive.Equals("AUTH OK"))
            {
                Console.WriteLine("AUTENTICACAO OK.");
                return true;
            }
            else
            {
                Console.WriteLine("AUTENTICACAO RECUSADA.");
                this.close();
                return false;
            }

        }

        public bool pedidoConexao()
        {
            byte[] inStream = new byte[1024];
            int numOfBytesRead = this.clientStream.Read(inStream, 0, 1024);
            ASCIIEncoding encoder = new ASCIIEncoding();
            string receive = encoder.GetString(inStream, 0, numOfBytesRead);

            if (receive.Equals("OPENVNC"))
            {
                Console.WriteLine("REMOTE OK.");
                return true;
            }

            return false;
        }

        public void RecebePacotes()
        {
            while (true)
            {
                int numDeBytesLidos = 0;
                int receiveSize = this.tcpClient.ReceiveBufferSize;
                byte[] message;
                try
                {
                    message = new byte[receiveSize];
                    numDeBytesLidos = this.clientStream.Read(message, 0, receiveSize);
                }
                catch (System.Exception)
                {
                    Console.WriteLine("SOCKET ERROR\n");
                    this.close();
                    break;
                }

                if (numDeBytesLidos == 0)
                {
                    this.close();
                    break;
                }

                System.Text.Encoding.ASCII.GetString(message, 0, numDeBytesLidos);

                if (onTunnel)
                {
                    conexao.enviarPacoteVNC(message, numDeBytesLidos);

                }

            }
            Console.WriteLine("Disconnecting from server...");
            this.close();
        }

        public void enviarPacote(byte[] buffer, int bufferSize)
        {
            if ((this.tcpClient != null) && (this.tcpClient.Connected))
            {
                try
                {
                    this.clientStream.Write(buffer, 0, bufferSize);
                    clientStream.Flush();
                }
                catch (System.Exception)
                {
                    this.close();
                    
                }
            }
        }

        public void eventoKeepAlive(object source, ElapsedEventArgs e)
        {
            string sendString = "AUTOKEEPALIVENATNET0X001";
            ASCIIEncoding encoder = new ASCIIEncoding();
            byte[] outStream = encoder.GetBytes(sendString);

            if (onTunnel)
            {
                enviarPacote(outStream, outStream.Length);
            }
        }

        public void close()
        {
            clientStream.Close();
            tcpClient.Close();
            this.conexao.fecharVNCServer();
            this.conexao.fecharThreads();
        }

    }
}
