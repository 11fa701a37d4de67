/*
 * Routes incoming XMPP messages for the main chat window and runs the setup that follows a
 * successful login. Each message is sent to one or more destinations by its custom extension tags,
 * its type and its child elements: chat windows, conference windows, invitation prompts, alert
 * popups, or contact-list and bookmark refreshes. Connection callbacks arrive off the UI thread,
 * so most handlers first re-post themselves onto the form before they touch controls or the shared
 * dictionaries of users, Jids, tree nodes, conferences and open conference windows. Login fills in
 * the current user's record, starts timers, asks the web service for a token and user info,
 * requests the user's own vCard and enables message carbons. Bookmark results rebuild the
 * conference list and close the windows of rooms that are no longer bookmarked. Two small HTTP
 * helpers read subscriber and admin flags from the web service.
 */
using System;
using System.Xml;
using System.Net;
using System.Windows.Forms;
using System.Collections.Generic;
using agsXMPP;
using agsXMPP.Xml;
using agsXMPP.protocol.client;
using agsXMPP.protocol.iq.disco;
using agsXMPP.protocol.iq.vcard;
using agsXMPP.protocol.extensions.bookmarks;
using XMPPClienteRallevia.MensagemRapida;
using XMPPClienteRallevia.AcessoRemoto;
using XMPPClienteRallevia.InformacaoRemota;
using XMPPClienteRallevia.TransferenciaArquivo;
using XMPPClienteRallevia.Conferencia;
using Microsoft.Win32;
using XMPPClienteRallevia.Contatos;


namespace XMPPClienteRallevia
{
    public partial class JanelaPrincipal : System.Windows.Forms.Form
    {
        /// <summary>
        /// Single entry point for every message the connection raises. The four tag checks are
        /// independent ifs that never return early, so one message can start several handlers and
        /// then also go through the type-based branches below.
        /// </summary>
        private void Conexao_OnMessage(object sender, agsXMPP.protocol.client.Message msg)
        {
            // Connection events fire on a non-UI thread. BeginInvoke queues the same call on the
            // form's thread and this call returns at once, so the body below always runs on the UI
            // thread.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new OnMessageDelegate(Conexao_OnMessage), new object[] { sender, msg });
                return;
            }

            // An exception anywhere in the routing is written to the console and swallowed, so one
            // malformed message does not stop later messages from being handled.
            try
            {
                // HAS TAG ACESSO REMOTO
                if (msg.HasTag(typeof(AcessoRemotoPacket)))
                {
                    // The object is created and not stored, so all of its handling happens inside
                    // its constructor, which gets the connection and the message.
                    AcessoRemoto.AcessoRemoto acessoRemoto = new AcessoRemoto.AcessoRemoto(Conexao, msg);
                }

                // HAS TAG CONFERENCIA
                if (msg.HasTag(typeof(ConferenciaPacket)))
                {
                    // The ConferenceRemoved subscription lets this window later drop the room's
                    // bookmark node through jm_ConferenceRemoved.
                    JanelaMUC jm = new JanelaMUC(Conexao, jid, msg);
                    jm.ConferenceRemoved += jm_ConferenceRemoved;
                }

                // HAS TAG TRANSFERENCIA ARQUIVO
                if (msg.HasTag(typeof(TransferenciaArquivoPacket)))
                {
                    // Like the remote-access case, the instance is created and discarded at once;
                    // the constructor receives the connection and the message.
                    TransferenciaArquivo.TransferenciaArquivo transferenciaArquivo = new TransferenciaArquivo.TransferenciaArquivo(Conexao, msg);
                }

                // HAS TAG INFORMACAO REMOTA
                if (msg.HasTag(typeof(InformacaoRemotaPacket)))
                {
                    // Created and discarded like the other tag handlers above; only its
                    // constructor sees the connection and message.
                    InformacaoRemota.InformacaoRemota informacaoRemota = new InformacaoRemota.InformacaoRemota(Conexao, msg);
                }

                //Mensagens de erro
                if (msg.Type == agsXMPP.protocol.client.MessageType.error)
                {
                    //Mensagem de erro
                    Console.WriteLine("Mensagem erro recebida: " + msg.Body + "De: " + msg.From + " Erro: " + msg.Value);
                }
                else if (msg.Type == MessageType.chat || msg.Type == MessageType.normal)
                {
                    // Conferências
                    string innerXML = msg.InnerXml;
                    // LoadXml runs only after TryParseXml confirms the text is well-formed. Inner
                    // XML with more than one top-level child is not a single document, so it is
                    // rejected and the unwrapping step below is skipped.
                    XmlDocument xmlDoc = new XmlDocument();
                    if(innerXML != null)
                    {
                        if (TryParseXml(innerXML))
                        {
                            xmlDoc.LoadXml(innerXML);
                            // Both searches cover the whole inner XML, nested elements included.
                            // Only the first message element found is used later.
                            XmlNodeList node = xmlDoc.GetElementsByTagName("forwarded");
                            XmlNodeList node_message = xmlDoc.GetElementsByTagName("message");

                            XmlNodeList bodyNode = xmlDoc.GetElementsByTagName("body");

                            // A forwarded element marks a wrapped message. Without one, msg stays
                            // as it was received.
                            if (node.Count > 0)
                            {
                                // conferencia com mensagem offline
                                agsXMPP.protocol.client.Message xmlMessage = new agsXMPP.protocol.client.Message();

                                if (node_message.Count > 0)
                                {
                                    // The first message element's OuterXml is parsed again as its
                                    // own document, so that its from and to attributes sit on the
                                    // root element.
                                    string outerXML = node_message[0].OuterXml;

                                    XmlDocument outerXmlDoc = new XmlDocument();
                                    outerXmlDoc.LoadXml(outerXML);

                                    XmlElement messageItems = outerXmlDoc.DocumentElement;

                                    if (messageItems != null)
                                    {
                                        if (messageItems.Attributes != null)
                                        {
                                            // Both addressing attributes are required. If either
                                            // is missing, msg keeps the outer message.
                                            if (messageItems.HasAttribute("from") && messageItems.HasAttribute("to"))
                                            {
                                                string de = messageItems.Attributes["from"].Value;

                                                string para = messageItems.Attributes["to"].Value;

                                                // When the wrapped message has no body element, the
                                                // replacement message gets neither addresses nor a
                                                // body, yet it still replaces msg below.
                                                if (outerXmlDoc.GetElementsByTagName("body").Count > 0 && de != null && para != null)
                                                {
                                                    //body
                                                    string teste = outerXmlDoc.GetElementsByTagName("body")[0].InnerText;

                                                    // A body containing the marker text is not copied.
                                                    // The replacement then has a null body and goes to
                                                    // the no-body branch, so no chat window opens.
                                                    if (!teste.Contains("MSG Global:"))
                                                    {
                                                        xmlMessage.Body = outerXmlDoc.GetElementsByTagName("body")[0].InnerText;
                                                    }

                                                    // from
                                                    xmlMessage.From = de;
                                                    xmlMessage.To = para;
                                                }

                                                // From here on the unwrapped message stands in for
                                                // the received one, so the sender seen below is the
                                                // inner from attribute and not the forwarding
                                                // entity.
                                                msg = xmlMessage;
                                            }
                                        }
                                    }

                                }
                            }
                        }
                    }
                                       
                    // Only messages with a body open a chat window. The first full Jid (resource
                    // included) seen for a bare Jid is the one kept in _usuariosJid; later
                    // resources do not overwrite it.
                    if (msg.Body != null)
                    {
                        if (!_usuariosJid.ContainsKey(msg.From.Bare))
                        {
                            _usuariosJid.Add(msg.From.Bare, msg.From);
                        }


                        // On this path the chat window is opened first, and then the message is
                        // searched for MUC invitation or decline payloads.
                        if (msg.HasChildElements)
                        {
                            // CONVITE CONFERENCIA
                            abrirJanelaChat(msg.From.Bare, msg);
                            //inclui contato na lista de contatos salvo no xml
                            contatosDB.usuario = _usuario.Login;
                            // The login is set on contatosDB before every adicionarContato call,
                            // so the sender is stored under the logged-in user's contacts.
                            contatosDB.adicionarContato(msg.From.Bare);

                            agsXMPP.protocol.x.muc.Invite inviteDecline;
                            agsXMPP.protocol.x.muc.User user;

                            agsXMPP.protocol.x.Conference conference = (agsXMPP.protocol.x.Conference)msg.SelectSingleElement(typeof(agsXMPP.protocol.x.Conference));
                            // A mediated invite may carry only the muc#user element; it comes from the room itself.
                            Jid sala = conference != null ? conference.Chatroom : msg.From;
                            // A muc#user element carries either an invite or a decline. Both
                            // children are read again with SelectSingleElement and assigned back
                            // before they are tested.
                            user = (agsXMPP.protocol.x.muc.User)msg.SelectSingleElement(typeof(agsXMPP.protocol.x.muc.User));

                            if (user != null)
                            {
                                user.Invite = (agsXMPP.protocol.x.muc.Invite)user.SelectSingleElement(typeof(agsXMPP.protocol.x.muc.Invite));
                                user.Decline = (agsXMPP.protocol.x.muc.Decline)user.SelectSingleElement(typeof(agsXMPP.protocol.x.muc.Decline));

                                // If both an invite and a decline are present, only the invite is
                                // handled.
                                if (user.Invite != null)
                                {
                                    inviteDecline = user.Invite;
                                    string usuario;
                                    // The inviter is shown by the display name in usuarios when
                                    // that contact is known, and by bare Jid otherwise.
                                    usuario = user.Invite.From.Bare;
                                    if (usuarios.ContainsKey(usuario))
                                        usuario = usuarios[usuario].Nome;

                                    // The main window is restored and brought forward first, so
                                    // the modal question that follows appears in front of the
                                    // user.
                                    this.Show();
                                    this.WindowState = FormWindowState.Normal;
                                    this.BringToFront();
                                    this.Focus();

                                    System.Media.SoundPlayer enterSound = new System.Media.SoundPlayer(XMPPClienteRallevia.Properties.Resources.incoming);
                                    enterSound.Play();

                                    // The invite Reason is shown as the conference name. When
                                    // accepted, it also becomes the window's name and the
                                    // bookmark's name.
                                    if (MessageBox.Show(usuario + " esta convidando você para entrar na Conferência de nome: " + inviteDecline.Reason, "Confirmar Conferencia", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                                    {
                                        // Bare Jids are used for both the own account and the
                                        // room, so resource parts never reach the room key or the
                                        // bookmark.
                                        JanelaMUC jm = new JanelaMUC(Conexao, (Jid)jid.Bare, (Jid)sala.Bare, usuarios, inviteDecline.Reason, _usuario);
                                        jm.ConferenceRemoved += jm_ConferenceRemoved;                                        

                                        //ADICIONA A CONFERENCIA NO BOOKMARK
                                        adicionarNoConferencia2(sala.Bare, inviteDecline.Reason);
                                        
                                    }
                                    else
                                    {
                                        // Recusar o convite da conferência
                                        agsXMPP.protocol.x.muc.MucManager mucManager = new agsXMPP.protocol.x.muc.MucManager(Conexao);
                                        // The decline goes to the inviter named in the invite, for
                                        // the room's bare Jid, with a fixed reason text.
                                        mucManager.Decline(inviteDecline.From, (Jid)sala.Bare, "Convite conferencia");
                                    }

                                }
                                else if (user.Decline != null)
                                {
                                    agsXMPP.protocol.x.muc.Decline decline = user.Decline;
                                    // A received decline only produces an informational box naming
                                    // the decliner's bare Jid; no state changes.
                                    MessageBox.Show(decline.From.Bare + " rejeitou a conferência.", "Conferencia", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                }

                            }
                        }
                        else
                        {
                            // Plain chat path: the chat window is opened or routed and the contact
                            // recorded, with no invitation parsing.
                            abrirJanelaChat(msg.From.Bare, msg);
                            //inclui contato na lista de contatos salvo no xml
                            contatosDB.usuario = _usuario.Login;
                            contatosDB.adicionarContato(msg.From.Bare);
                        }

                    }
                    else if (msg.Type != MessageType.groupchat)
                    {
                        // A message without a body that is not groupchat opens the chat only when
                        // it carries a message event (XEvent), such as a typing notice. The
                        // console line is written in either case.
                        if (msg.XEvent != null)
                        {
                            abrirJanelaChat(msg.From.Bare, msg);
                        }
                        //Maybe it is an event without a body
                        Console.WriteLine("Message with no body");
                    }
                }
                else if (msg.Type == MessageType.headline)
                {
                   // A headline with an alert tag is shown in an alert window, labelled with the
                   // sender's display name, and with sector and unit when both are known.
                   if (msg.HasTag("alert"))
                   {
                        string remetente;
                        remetente = msg.From.Bare;

                        // PEGAR NOME USUARIO Tag alert
                        if (usuarios.ContainsKey(msg.From.Bare) && usuarios[msg.From.Bare] != null)
                        {
                            // The display name replaces the bare Jid only when it is set, and the
                            // suffix needs both fields. For example, Nome "N", Setor "S" and
                            // Unidade "U" give "N[S - U]".
                            Usuario u = usuarios[msg.From.Bare];
                            if (u.Nome != null)
                                remetente = u.Nome;
                            if (u.Setor != null && u.Unidade != null)
                            {
                                remetente = remetente + "[" + u.Setor + " - " + u.Unidade + "]";
                            }
                        }

                        // DATA
                        DateTime dataSaida;
                        string dataSaidaString;

                        // A delay stamp means the server stored the alert and delivered it later.
                        // Its stamp is converted to local time so that the original send time is
                        // shown. Without a stamp, the local time of arrival is used.
                        if(msg.XDelay != null)
                        {
                            DateTime dataSaidaSemFuso = msg.XDelay.Stamp;

                            dataSaida = dataSaidaSemFuso.ToLocalTime();
                            // The timestamp is wrapped in brackets in day/month/year 24-hour form,
                            // the same format as in the else branch.
                            dataSaidaString = "[" + dataSaida.ToString("dd/MM/yyyy HH:mm:ss") + "]";
                        }
                        else
                        {
                            dataSaida = System.DateTime.Now;
                            dataSaidaString = "[" + dataSaida.ToString("dd/MM/yyyy HH:mm:ss") + "]";
                        }

                        // ALERT EM TELA
                        string AlertAviso = msg.Body + "\r\n\r\n" + Textos.enviadopor + ": " + remetente + " (" + msg.From.Bare + ")" + "\r\n" + dataSaidaString;
                        //Mensagem de alerta recebida vinda de um usuario
                        AlertAviso = AlertAviso.Replace("<BR>", "\r\n");
                        // These four exact replacements cover only these spellings. Variants such
                        // as "<Br>" or "<br/>" stay in the text as typed.
                        AlertAviso = AlertAviso.Replace("<br>", "\r\n");
                        AlertAviso = AlertAviso.Replace("<BR />", "\r\n");
                        AlertAviso = AlertAviso.Replace("<br />", "\r\n");
                        // The finished text goes to a new alert window, which is handed to Shake.
                        // Neither object is kept by this method.
                        JanelaAlerta JA = new JanelaAlerta(AlertAviso);
                        Shake(JA);
                    }

                    // A notification headline may hold several notification children. Each one is
                    // matched by substring on its serialized XML, so a single child can trigger
                    // more than one action.
                    if (msg.HasTag("notification"))
                    {
                        string element = msg.GetAttribute("xmlns");
                        string elementname = msg.GetTag("notification");

                        agsXMPP.Xml.Dom.ElementList list = msg.SelectElements("notification");

                        foreach (agsXMPP.Xml.Dom.Element lista in list)
                        {
                            string item = lista.ToString();

                            // The offline-conference marker is acted on from any sender. The room
                            // key is the message sender's bare Jid, and the whole message is
                            // passed to abrirJanelaMuc.
                            if (item.Contains("http://servidor.example/xmpp/muc#offline"))
                            {
                                // Abrir janela muc antes de colocar alerta

                                string partilha = lista.GetAttribute("msg_from");
                                string jidMuc = msg.From.Bare;
                                string mensagem = msg.Body;                                

                                abrirJanelaMuc(jidMuc, msg);
                            }

                            // Contact-list and bookmark actions are taken only when the message
                            // comes from this fixed notification account. The check is repeated
                            // for each notification child.
                            if (msg.From.Bare == "notification@servidor.example")
                            {
                                // Atualiza os contatos atuais com informações do webservice
                                if (item.Contains("http://servidor.example/xmpp/contactlist#reload"))
                                {
                                    // Recebe os vcards
                                    // Essa chamada irá rodar a função onVcardsConcluida no final da função
                                    webservice.BuscaVcardsEventHandler += onVcardsConcluida;
                                    webservice.buscarVcardsEvent();

                                }

                                // Adição de contatos e cria em arvore        
                                if (item.Contains("http://servidor.example/xmpp/contactlist#add"))
                                {
                                    // The body holds the Jid of the contact to add.
                                    // onUserInfoResult handles the reply and unsubscribes itself
                                    // at its end, so each request subscribes again.
                                    string adicionarUsuario = msg.Body;
                                    if (adicionarUsuario != null)
                                    {
                                        webservice.UserInfoEventHandler += onUserInfoResult;
                                        webservice.username = Conexao.MyJID.Bare;
                                        webservice.getUserInfoEvent(adicionarUsuario);

                                        // Essa chamada irá rodar a função onUserInfoResult no final da função
                                    }
                                }

                               // Remove contatos da arvore
                                if (item.Contains("http://servidor.example/xmpp/contactlist#remove"))
                                {
                                    // The body holds the Jid of the contact to remove from the
                                    // tree. A message without a body removes nothing.
                                    string usuarioRemover = msg.Body;

                                    if (usuarioRemover != null)
                                    {
                                        string partilha = msg.Body;
                                        removerUsuario(usuarioRemover);
                                    }
                                }


                                if (item.Contains("http://servidor.example/xmpp/bookmarks#reload"))
                                {
                                    // Bookmarks are requested again; onGetBookmarks then rebuilds
                                    // the conference list and the windows.
                                    getBookmarks();
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Opens or restores the conference window for a room key. When no window exists, or the
        /// stored one has been disposed, it creates a minimized one and passes it the message. The
        /// display name comes from the bookmarked conferencias when the room is there, and is empty
        /// otherwise.
        /// </summary>
        public void abrirJanelaMuc(string jidmuc, agsXMPP.protocol.client.Message mensagem)
        {
            if (_janelasMUC.ContainsKey(jidmuc))
            {
                JanelaMUC jm = _janelasMUC[jidmuc];
                string nomejidmuc = _janelasMUC[jidmuc].Name;

                string nome = "";
                if (conferencias.ContainsKey(jidmuc))
                {
                    nome = conferencias[jidmuc].Name;
                }

                // A closed window stays in _janelasMUC as a disposed form, so a new window
                // replaces it under the same key.
                if (jm.IsDisposed)
                {
                    _janelasMUC[jidmuc] = null;
                    jm = null;
                    jm = new JanelaMUC(Conexao, jid, jidmuc, usuarios, nome, _usuario);
                    jm.WindowState = FormWindowState.Minimized;
                    jm.Visible = true;
                    // The new window is created minimized yet visible, and only then given the
                    // message through notificar.
                    jm.notificar(mensagem);
                    _janelasMUC[jidmuc] = jm;
                }
                else
                {
                    // For a live window, it is minimized, shown, and restored to maximized or
                    // normal according to its state before. This window is not passed the message
                    // here.
                    FormWindowState windowsBackPrevious = jm.WindowState;
                    jm.WindowState = FormWindowState.Minimized;
                    jm.Show();
                    if (windowsBackPrevious == FormWindowState.Maximized)
                    {
                        jm.WindowState = FormWindowState.Maximized;
                    }
                    else
                    {
                        jm.WindowState = FormWindowState.Normal;
                    }
                }
            }
            else
            {
                string nome = "";
                if (conferencias.ContainsKey(jidmuc))
                {
                    nome = conferencias[jidmuc].Name;
                }
                

                JanelaMUC jm = new JanelaMUC(Conexao, jid, jidmuc, usuarios, nome, _usuario);
                jm.WindowState = FormWindowState.Minimized;
                jm.Visible = true;
                jm.notificar(mensagem);
                // Add would throw on a duplicate key, but this branch runs only when the key is
                // absent.
                _janelasMUC.Add(jidmuc, jm);
            }
        }


        /// <summary>
        /// When a conference window reports its room as removed, the room's conference node is
        /// removed as well.
        /// </summary>
        public void jm_ConferenceRemoved(object sender, ConferenceRemovedEventArgs e)
        {
            removerNoConferencia(e.conferenceJid);
        }

        /// <summary>
        /// Parses the text into a throwaway document only to test whether it is well-formed, so the
        /// caller parses the same text a second time when this returns true. Only XmlException is
        /// caught, which is why the caller checks for null first.
        /// </summary>
        public bool TryParseXml(string s)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(s);

                return true;
            }
            catch (XmlException e)
            {
                Console.WriteLine(e.ToString());
                return false;
            }
        }

        private void Conexao_OnLogin(object sender)
        {
            if (this.InvokeRequired)
            {
                // The call is re-posted with this form as the sender; the original sender is never
                // used.
                this.BeginInvoke(new ObjectHandler(Conexao_OnLogin), new object[] { this });
                return;
            }
            
            //COLOCA O USUARIO OBJETO DA CLASSE _USUARIO, LOGO APOS LOGAR TEM O JID

            _usuario.Senha = textBox2.Text;
            // The bare Jid becomes the login; it is read from the connection and not from the
            // form. The password was copied just before from the login textbox.
            _usuario.Login = Conexao.MyJID.Bare;

            // Every permission starts enabled except JanelaFixa. onUserInfoResult later overwrites
            // these with the web service's values for this user.
            _usuario.Transferencia = true;
            _usuario.AcessoRemoto = true;
            _usuario.ChamarAtencao = true;
            _usuario.MensagemGlobal = true;
            _usuario.JanelaFixa = false;

            if(configuracoes.mostrarBarraTarefas)
            {
                // The tray timer runs every 10 seconds, and only when the taskbar option is set.
                notifyIconTimer.Interval = 10000; //10 segundos
                notifyIconTimer.Start();
            }

            notifyIcon1.Text = "Chat Seguro | " + Conexao.Username + ": " + Conexao.Status;
            notifyIcon1.BalloonTipText = Textos.foiminimizado;

            label4.Text = Textos.carregandocontatos;
            progressBar1.Visible = true;

            // Obtem Informações do webservice
            QuantidadeRosterItem = 0;
            // The roster counters and the progress bar restart at zero, and the contact tree stays
            // hidden while the contacts load.
            progressBar1.Value = 0;
            QuantidadeRosterItemProgressbar = 0;
            TreeView1.Visible = false;

            // The token is requested with the login and password before the other web service
            // calls in this method.
            webservice.getTokenService(_usuario.Login, _usuario.Senha);

            // faz a requisição do VCARD ()
            VcardIq viq = new VcardIq(IqType.get, new Jid(Conexao.MyJID.Bare));
            // The user's own vCard is requested, and the reply is handled by VcardResult.
            Conexao.IqGrabber.SendIq(viq, new IqCB(VcardResult), null);

            // faz a requisição do USER INFO            

            webservice.UserInfoEventHandler += onUserInfoResult;
            webservice.username = Conexao.MyJID.Bare;
            // Because this Jid equals _usuario.Login, the reply takes the logged-in-user branch of
            // onUserInfoResult and sets the permission flags.
            webservice.getUserInfoEvent(Conexao.MyJID.Bare);

            // Verifica se o usuário é assinante para habilitar Native XMPP
            isAssinante(Conexao.MyJID.Bare);

            atualiza();

            // The login sound and the loading of stored contacts share one try. A failure is
            // logged and login goes on, but a failing sound also skips the contact load.
            try
            {                
                System.Media.SoundPlayer login = new System.Media.SoundPlayer(XMPPClienteRallevia.Properties.Resources.login);
                login.Play();

                // The user is set before LoadFromFile, the same order used before every
                // adicionarContato call.
                contatosDB.usuario = _usuario.Login;
                contatosDB.LoadFromFile();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
			
			//dispatcher CONNECTION
            statusConexaoTimer.Interval = 5000; //5  segundos 
            // The connection-status timer runs every 5 seconds for the whole session.
            statusConexaoTimer.Start();

            // Ativar o Message Carbons
            agsXMPP.protocol.client.IQ iq = new agsXMPP.protocol.client.IQ(IqType.set);
            // This enables Message Carbons (urn:xmpp:carbons:2), so messages this account
            // exchanges on its other resources are copied to this one as well. The IQ is sent
            // without a callback, so the server's reply is not checked.
            iq.From = Conexao.MyJID;
            iq.GenerateId();

            agsXMPP.Xml.Dom.Element enableCarbons = new agsXMPP.Xml.Dom.Element("enable", "", "urn:xmpp:carbons:2");

            iq.AddChild(enableCarbons);
            Conexao.Send(iq);

            /*
             <iq type="set" id="1">
                <enable xmlns="urn:xmpp:carbons:2"/>
            </iq>
             */
        }

        private void getBookmarks()
        {
            BookmarkManager bookmarkManager = new BookmarkManager(Conexao);
            // Asks for the private bookmark storage; onGetBookmarks handles the reply.
            bookmarkManager.RequestBookmarks(new IqCB(onGetBookmarks));
        }

        //Le a info de um usuario e adiciona na listagem dele.
        public void onUserInfoResult(object sender,  XMPPClienteRallevia.Webservice.UserInfoEventArgs e)
        {
            Funcoes funcoes = new Funcoes();

            try
            {
                // algumas funções do gerenciador de contatos tem pools paralelos
                // thats why we need invocation
                if (this.InvokeRequired)
                {
                    // Invoke runs the same call synchronously on the UI thread. When it returns,
                    // this outer call still reaches the unsubscribe at the end of the method.
                    this.Invoke((MethodInvoker)(() => onUserInfoResult(sender, e)));
                    return;
                }

                Webservice.UserInfoObj userInfo = e.userInfo;

                // A null userInfo changes nothing; the handler is only unsubscribed.
                if (userInfo != null)
                {
                    Usuario usuario = new Usuario();


                    // INFORMAÇÕES DO USUARIO LOGADO
                    if (_usuario.Login == userInfo.jid)
                    {
                        // Each server flag is 0 or 1. Any other value leaves the current setting
                        // as it was. This branch runs only for the logged-in account's own info.
                        if (userInfo.acessoremoto == 0)
                        {
                            _usuario.AcessoRemoto = false;
                            // Only the remote-access request item is switched; the context menu is
                            // then refreshed to show the change.
                            solicitarAcessoRemotoToolStripMenuItem.Enabled = false;
                            solicitarAcessoRemotoToolStripMenuItem.Enabled = false;
                            contextMenuStrip2.Refresh();
                        }
                        else if (userInfo.acessoremoto == 1)
                        {
                            _usuario.AcessoRemoto = true;
                            solicitarAcessoRemotoToolStripMenuItem.Enabled = true;
                            contextMenuStrip2.Refresh();
                        }

                        if (userInfo.chamaratencao == 0)
                        {
                            _usuario.ChamarAtencao = false;
                        }
                        else if (userInfo.chamaratencao == 1)
                        {
                            _usuario.ChamarAtencao = true;
                        }
                        
                        if (userInfo.janelafixa == 1)
                        {
                            _usuario.JanelaFixa = true;
                        }
                        else if (userInfo.janelafixa == 0)
                        {
                            _usuario.JanelaFixa = false;
                        }

                        if (userInfo.transferencia == 1)
                        {
                            _usuario.Transferencia = true;
                        }
                        else if (userInfo.transferencia == 0)
                        {
                            _usuario.Transferencia = false;
                        }

                        if (userInfo.mensagemglobal == 0)
                        {
                            enviarMensagemParaTodosToolStripMenuItem.Enabled = false;
                            _usuario.MensagemGlobal = false;
                        }
                        else if (userInfo.mensagemglobal == 1)
                        {
                            enviarMensagemParaTodosToolStripMenuItem.Enabled = true;
                            _usuario.MensagemGlobal = true;
                        }

                        // Every open chat window that is not disposed receives the updated
                        // permissions, so its controls follow the new flags.
                        foreach(KeyValuePair<string, JanelaChat> janela in janelasChat)
                        {
                            if (janela.Key != null)
                            {
                                if (janela.Value != null)
                                {
                                    if (!janela.Value.IsDisposed)
                                    {
                                        janela.Value.atualizaPermissoes(_usuario);
                                    }
                                }
                            }
                        }

                    }
                    else
                    {
                        // CONTINUA PROCESSO
                        if (!usuarios.ContainsKey(userInfo.jid))
                        {
                            // An unknown contact starts with status 0 and with its name fields
                            // mapped through utf8map.
                            usuario.Status = 0;
                            usuario.Unidade = funcoes.utf8map(userInfo.unidade);
                            usuario.Setor = funcoes.utf8map(userInfo.setor);
                            usuario.Nome = funcoes.utf8map(userInfo.nome);
                            Jid jidUser = new Jid(userInfo.jid);
                        }
                        else
                        {
                            // A known contact is updated in place, because the same object is held
                            // in usuarios.
                            usuario = usuarios[userInfo.jid];
                        }

                        // Unit, sector and name are updated only when the reply has all three.
                        if (userInfo.unidade != null && userInfo.setor != null && userInfo.nome != null)
                        {
                            //recupera e compara tag unidade, setor
                            string unidadeTemp = funcoes.utf8map(userInfo.unidade);
                            string setorTemp = funcoes.utf8map(userInfo.setor);

                            //verifica se o contato está mudando de unidade
                            if ((usuario.Unidade != null) || (usuario.Setor != null))
                            {
                                // A change of unit or sector moves the contact. The old entry is
                                // removed through removerUsuario, and a new Usuario takes over,
                                // keeping only the status, so it can be added again with the new
                                // values.
                                if ((usuario.Unidade != unidadeTemp) || (usuario.Setor != setorTemp))
                                {
                                    //recupera status anterior
                                    int statusTemp = usuario.Status;
                                    removerUsuario(usuario.Login);
                                    usuario = new Usuario();
                                    usuario.Status = statusTemp;
                                }
                            }

                            //adiciona as tags no contato
                            usuario.Unidade = funcoes.utf8map(userInfo.unidade);
                            usuario.Setor = funcoes.utf8map(userInfo.setor);
                            usuario.Nome = funcoes.utf8map(userInfo.nome);
                        }

                        // The login is set after the move branch, because a new Usuario created
                        // there has no login yet.
                        usuario.Login = userInfo.jid;

                        // Each lookup table is filled only when the Jid is missing, so repeated
                        // replies for one contact never throw on duplicate keys.
                        if (!usuarios.ContainsKey(userInfo.jid))
                        {
                            usuarios.Add(usuario.Login, usuario);
                        }

                        if (!usuariosJid.ContainsKey(userInfo.jid))
                        {
                            Jid jidUser = new Jid(userInfo.jid);
                            usuariosJid.Add(userInfo.jid, jidUser);
                        }

                        if (!_usuariosJid.ContainsKey(userInfo.jid))
                        {
                            Jid jidUser = new Jid(userInfo.jid);
                            _usuariosJid.Add(userInfo.jid, jidUser);
                        }

                        if (!nos_usuario.ContainsKey(userInfo.jid))
                        {
                            // The tree node is labelled with the Jid. Its icon index follows
                            // status 1, 2 or 3, and any other status keeps index 0.
                            TreeNode trnNewNode = new TreeNode(userInfo.jid);
                            trnNewNode.SelectedImageIndex = 0;	//previne IndexOutOfRange exception, usar indice default
                            trnNewNode.ImageIndex = 0;

                            if (usuario.Status == 1)
                            {
                                trnNewNode.SelectedImageIndex = 1;
                                trnNewNode.ImageIndex = 1;
                            }
                            if (usuario.Status == 2)
                            {
                                trnNewNode.SelectedImageIndex = 2;
                                trnNewNode.ImageIndex = 2;
                            }
                            if (usuario.Status == 3)
                            {
                                trnNewNode.SelectedImageIndex = 3;
                                trnNewNode.ImageIndex = 3;
                            }

                            nos_usuario.Add(userInfo.jid, trnNewNode);
                        }
                        
                        // adicionaUsuario gets the contact for both new and known contacts.
                        adicionaUsuario(usuario);
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure the handler is unsubscribed here and again after the catch. The
                // second removal of a delegate that is no longer subscribed does nothing.
                Console.WriteLine(ex.ToString());
                //desliga o eventhandler de webservice
                webservice.UserInfoEventHandler -= onUserInfoResult;
            }

            //desliga o eventhandler de webservice
            webservice.UserInfoEventHandler -= onUserInfoResult;
        }

        //FUNCOES DE BOOKMARK PARA CONFERENCIAS
        private void onGetBookmarks(object sender, IQ iq, object data)
        {
            try
            {
                // Only result IQs whose query holds a bookmark storage element go on; any other
                // reply is ignored.
                if (iq.Type == IqType.result)
                {
                    if (iq.Query != null)
                    {
                        if (iq.Query.HasTag(typeof(Storage)))
                        {
                            if (iq.Query.SelectSingleElement(typeof(Storage)) != null)
                            {
                                Storage str = iq.Query.SelectSingleElement(typeof(Storage)) as Storage;
                                Conference[] confs = str.GetConferences();

                                if (confs != null)
                                {
                                    // The thread check comes after parsing, so a call off the UI
                                    // thread parses the storage once here and again inside the
                                    // invoked call.
                                    if (this.InvokeRequired)
                                    {
                                        this.Invoke((MethodInvoker)(() => onGetBookmarks(sender, iq, data)));
                                        return;
                                    }

                                    //testa se deve de autojoin e remove conferencias que nao existem mais
                                    List<string> listaRemovidosConferencias = new List<string>();
                                    // Rooms present before but missing from the new list are
                                    // collected first and handled after the scan. For example, old
                                    // rooms {a, b} with new bookmarks {b, c} mark a as removed.
                                    foreach (Conference conf2 in conferencias.Values)
                                    {
                                        string chatRoom = conf2.Jid.Bare;
                                        bool removido = true;
                                        foreach (Conference conf in confs)
                                        {
                                            if ((string)conf.Jid == chatRoom)
                                            {
                                                removido = false;
                                            }
                                        }
                                        if (removido)
                                        {
                                            listaRemovidosConferencias.Add(chatRoom);
                                        }
                                    }

                                    //remove as alas de conferências deletadas ou não existentes
                                    foreach (string chatRoom in listaRemovidosConferencias)
                                    {
                                        if (_janelasMUC.ContainsKey(chatRoom))
                                        {
                                            JanelaMUC jm = _janelasMUC[chatRoom];
                                            _janelasMUC.Remove(chatRoom);
                                            // The window is taken out of the dictionary before
                                            // Close, so no later lookup finds it.
                                            jm.Close();
                                        }
                                        removerNoConferencia(chatRoom);
                                    }
                                    listaRemovidosConferencias = null;

                                    // Both maps are rebuilt from the received list alone, so
                                    // renamed or re-added bookmarks replace the older entries.
                                    conferencias.Clear();
                                    nos_conferencias.Clear();

                                    foreach (Conference conf in confs)
                                    {
                                        // A bookmark with no name, Jid or nickname is skipped
                                        // entirely: it gets no node and no window.
                                        if ((conf.Name != null) && (conf.Jid != null) && (conf.Nickname != null))
                                        {
                                            if (!conferencias.ContainsKey(conf.Jid.Bare))
                                            {
                                                conferencias.Add(conf.Jid.Bare, conf);
                                                adicionarNoConferencia(conf);
                                            }
                                            // An existing window that is not disposed is left as
                                            // it is. A room with AutoJoin and no window gets a new
                                            // visible window.
                                            if (_janelasMUC.ContainsKey(conf.Jid))
                                            {
                                                if (!_janelasMUC[conf.Jid].IsDisposed)
                                                {
                                                    //atualizando conferencia antiga
                                                    JanelaMUC jm = _janelasMUC[conf.Jid];
                                                    if ((jm.IsDisposed) && (conf.AutoJoin))
                                                    {
                                                        _janelasMUC[conf.Jid] = null;
                                                        jm = new JanelaMUC(Conexao, jid, conf.Jid, usuarios, conf.Name, _usuario);
                                                        jm.ConferenceRemoved += jm_ConferenceRemoved;
                                                        jm.Visible = true;
                                                        _janelasMUC[conf.Jid] = jm;
                                                    }
                                                }
                                            }
                                            else if (conf.AutoJoin)
                                            {
                                                //criando janela da conferencia nova
                                                JanelaMUC jm = new JanelaMUC(Conexao, jid, conf.Jid, usuarios, conf.Name, _usuario);
                                                jm.ConferenceRemoved += jm_ConferenceRemoved;
                                                jm.Visible = true;
                                                // The window is stored under the Jid string, the
                                                // same key later lookups by conference Jid use.
                                                _janelasMUC.Add(conf.Jid.ToString(), jm);
                                            }
                                        }
                                    }

                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        private void FindChatRooms()
        {
            // Asks the conference service for its list of rooms (disco#items); OnGetChatRooms
            // handles the reply.
            DiscoItemsIq iq = new DiscoItemsIq(IqType.get);
            iq.To = new Jid("conference.servidor.example");
            Conexao.IqGrabber.SendIq(iq, new IqCB(OnGetChatRooms));
        }

        private void OnGetChatRooms(object sender, IQ iq, object data)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new IqCB(OnGetChatRooms), new object[] { sender, iq, data });
                return;
            }

            try
            {
                // A reply without a disco items query is ignored.
                DiscoItems items = iq.Query as DiscoItems;
                if (items == null)
                    return;

                DiscoItem[] discoItems = items.GetDiscoItems();
                foreach (DiscoItem di in discoItems)
                {
                    System.Windows.Forms.TreeNode noSala = new System.Windows.Forms.TreeNode(di.Name);
                    noSala.Tag = di.Jid.ToString();

                    // Every listed room gets a conference window, opened with bare Jids and the
                    // fixed name text. The tree node built above is not added anywhere.
                    JanelaMUC jm = new JanelaMUC(Conexao, (Jid)jid.Bare, (Jid)di.Jid.Bare, usuarios, "NOME", _usuario);
                    jm.ConferenceRemoved += jm_ConferenceRemoved;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }
        //FIM FUNCOES DE BOOKMARK PARA CONFERENCIAS

        /*** FUNCOES DO WEBSERVICE ***/
        public void isAssinante(string usuario)
        {
            try
            {
                // The proxy is chosen from the settings. When the explicit proxy is on, the
                // default credentials are used, replaced by the configured ones only when both
                // user and password are non-empty. When neither proxy option is set, the proxy is
                // turned off; with the system-proxy option, the client keeps its default.
                System.Net.WebClient client = new System.Net.WebClient();

                if (configuracoes.UsarProxy)
                {
                    myproxy = new System.Net.WebProxy("http://" + configuracoes.ServidorProxy + ":" + configuracoes.PortaProxy);
                    myproxy.UseDefaultCredentials = true;

                    client.Proxy = myproxy;

                    if ((configuracoes.UsuarioProxy != "") && (configuracoes.SenhaProxy != ""))
                    {
                        myproxy.Credentials = new System.Net.NetworkCredential(configuracoes.UsuarioProxy, configuracoes.SenhaProxy);
                    }
                }
                else if(!configuracoes.UsarProxyWindows)
                {
                    client.Proxy = null;
                }

                // DownloadString is synchronous, so the calling thread waits for the reply. At
                // login this is the UI thread.
                string result = client.DownloadString("http://www.servidor.example/admin/webservice/isassinante/" + usuario);
                
                //resultado esperado eh 1 ou 0
                if (result.Contains("1"))
                {
                    // Any "1" anywhere in the reply sets assinante. On an exception the previous
                    // value is kept.
                    assinante = true;
                }
                else
                {
                    assinante = false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        public bool isAdmin(string usuario)
        {
            try
            {
                // The proxy is chosen exactly as in isAssinante.
                System.Net.WebClient client = new System.Net.WebClient();

                if (configuracoes.UsarProxy)
                {
                    myproxy = new System.Net.WebProxy("http://" + configuracoes.ServidorProxy + ":" + configuracoes.PortaProxy);
                    myproxy.UseDefaultCredentials = true;

                    client.Proxy = myproxy;

                    if ((configuracoes.UsuarioProxy != "") && (configuracoes.SenhaProxy != ""))
                    {
                        myproxy.Credentials = new System.Net.NetworkCredential(configuracoes.UsuarioProxy, configuracoes.SenhaProxy);
                    }
                }
                else if (!configuracoes.UsarProxyWindows)
                {
                    client.Proxy = null;
                }

                string result = client.DownloadString("http://www.servidor.example/admin/webservice/isadmin/" + usuario);

                //resultado esperado eh 1 ou 0
                if (result.Contains("1"))
                {
                    // True only when the reply contains a "1" somewhere; any other reply gives
                    // false.
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            // Reached only after an exception, so a failed request counts as not admin.
            return false;
        }
        /*** FIM DE FUNCOES DO WEBSERVICE ***/
    }
}
