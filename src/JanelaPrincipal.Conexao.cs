/*
 * Partial main-window code that fetches per-user settings over HTTP and reacts to XMPP connection
 * events. The HTTP helpers ask a web service, keyed by user name, for the server address, the
 * customisation flag, the logo and the background colour; they apply and persist what comes back
 * and log failures to the console. Each connection handler re-posts itself to the UI thread with
 * BeginInvoke and returns. Roster items raise a counter and may request vCards, vCard replies
 * advance a second counter until the contact list is shown, and a close or error clears all
 * contact and tree state and, unless the disconnect was requested, starts the reconnect timer.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Collections.Generic;
using agsXMPP.protocol.iq.roster;
using agsXMPP.protocol.client;
using agsXMPP.protocol.iq.vcard;
using agsXMPP.Xml.Dom;
using System.Drawing;
using System.Media;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using agsXMPP.protocol.x.muc;
using agsXMPP.protocol.iq.disco;
using agsXMPP.Xml;
using System.Net;
using System.Net.Sockets;
using agsXMPP;
using System.Security.Cryptography;
using XMPPClienteRallevia;
using System.Security.Authentication;
using System.Threading;
using System.Security.Principal;
using agsXMPP.protocol.extensions;
using agsXMPP.protocol.extensions.si;

namespace XMPPClienteRallevia
{
    public partial class JanelaPrincipal : System.Windows.Forms.Form
    {

        /// <summary>
        /// Asks the web service whether the given user has a customised client. Any response that
        /// contains the character 1 counts as yes, so both "1" and "10" give true. The flag is
        /// saved to the settings file either way. On any exception the stored flag is left as it
        /// was and the method returns false.
        /// </summary>
        public bool isPersonalizar(string usuario)
        {
            try
            {
                WebClient client = new WebClient();
                // Proxy rule shared by every request in this file. An explicit proxy is built from
                // the stored host and port and first uses the Windows logon credentials; a user
                // name and password replace them only when both are non-empty. With no explicit
                // proxy and the Windows-proxy option off, Proxy is set to null so the system proxy
                // is bypassed; otherwise the default system proxy stays. The myproxy field is
                // overwritten on every call.
                if (configuracoes.UsarProxy)
                {
                    myproxy = new WebProxy("http://" + configuracoes.ServidorProxy + ":" + configuracoes.PortaProxy);
                    myproxy.UseDefaultCredentials = true;
                    client.Proxy = myproxy;
                    if (configuracoes.UsuarioProxy != "" && configuracoes.SenhaProxy != "")
                    {
                        myproxy.Credentials = new NetworkCredential(configuracoes.UsuarioProxy, configuracoes.SenhaProxy);
                    }
                }
                else if (!configuracoes.UsarProxyWindows)
                {
                    client.Proxy = null;
                }
                string r = client.DownloadString("http://www.mensageiro.example/admin/webservice/ispersonalizar/" + usuario);

                // Contains is a substring test, not an equality test.
                if (r.Contains("1"))
                {
                    configuracoes.Personalizado = true;
                    configuracoes.SaveToFile();
                    return true;
                }
                else
                {
                    configuracoes.Personalizado = false;
                    configuracoes.SaveToFile();
                    return false;
                }
            }
            catch(Exception e)
            {
                Console.WriteLine(e.ToString());
            }
            return false;
        }
        /// <summary>
        /// Downloads the check, loading and cloud-download icons into Documents\MidaRio once each,
        /// skipping files that already exist, and then fetches the emojis. It always returns false.
        /// </summary>
        public bool getImages()
        {
            try
            {
                string img = "http://www.mensageiro.example/images/check-icon.png";
                string filename = null;
                // The Personal special folder is the user's Documents folder; all three images go
                // into the same subfolder beneath it.
                string pastausuario = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                
                //checkicon
                String savePath = pastausuario + "\\MidaRio\\check-icon.png";
                System.Uri url = new System.Uri(img);
                savePath = pastausuario + "\\MidaRio\\check-icon.png";
                filename = Path.GetFileName(img);
                // The download runs only when the file is missing, so a changed image on the
                // server is not fetched again while a local copy exists.
                if (!File.Exists(pastausuario + "\\MidaRio\\check-icon.png"))
                {
                    savePath = pastausuario + "\\MidaRio\\" + filename;

                    HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(img);
                    if (configuracoes.UsarProxy)
                    {
                        myproxy = new WebProxy("http://" + configuracoes.ServidorProxy + ":" + configuracoes.PortaProxy);
                        myproxy.UseDefaultCredentials = true;
                        request.Proxy = myproxy;
                        if (configuracoes.UsuarioProxy != "" && configuracoes.SenhaProxy != "")
                        {
                            myproxy.Credentials = new NetworkCredential(configuracoes.UsuarioProxy, configuracoes.SenhaProxy);
                        }
                    }
                    else if (!configuracoes.UsarProxyWindows)
                    {
                        request.Proxy = null;
                    }
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                        // This image is decoded straight from the response stream, and the
                        // response is closed only after the image has been saved.
                        Image image = Image.FromStream(response.GetResponseStream());
                        // Image.Save does not create folders, so the subfolder must already exist;
                        // otherwise Save throws and the catch skips every later download,
                        // including the emojis.
                        image.Save(savePath.Replace('\\', Path.DirectorySeparatorChar));
                        response.Close();
                }
                //loading.gif
                img = "http://www.mensageiro.example/images/loading.gif";
                filename = null;
                url = new System.Uri(img);
                savePath = pastausuario + "\\MidaRio\\loading.gif";
                filename = Path.GetFileName(img);
                if (!File.Exists(pastausuario + "\\MidaRio\\loading.gif"))
                {
                    savePath = pastausuario + "\\MidaRio\\" + filename;
                    HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(img);
                    if (configuracoes.UsarProxy)
                    {
                        myproxy = new WebProxy("http://" + configuracoes.ServidorProxy + ":" + configuracoes.PortaProxy);
                        myproxy.UseDefaultCredentials = true;
                        request.Proxy = myproxy;
                        if (configuracoes.UsuarioProxy != "" && configuracoes.SenhaProxy != "")
                        {
                            myproxy.Credentials = new NetworkCredential(configuracoes.UsuarioProxy, configuracoes.SenhaProxy);
                        }
                    }
                    else if (!configuracoes.UsarProxyWindows)
                    {
                        request.Proxy = null;
                    }
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    // The body is copied into a MemoryStream and the response closed before
                    // decoding. GDI+ needs the source stream for as long as the Image lives, which
                    // matters for GIFs, so the image then depends on memory and not on the open
                    // network response.
                    Stream stream = response.GetResponseStream();
                    MemoryStream ms = new MemoryStream();
                    stream.CopyTo(ms);
                    response.Close();
                    // Rewinding is required because CopyTo leaves the position at the end, and
                    // decoding from there would fail.
                    ms.Position = 0;
                    stream = ms;
                    Image image = Image.FromStream(stream);
                    image.Save(savePath.Replace('\\', Path.DirectorySeparatorChar));
                }
                //cloud-download.png
                img = "http://www.mensageiro.example/images/cloud-download.png";
                filename = null;
                url = new System.Uri(img);
                savePath = pastausuario + "\\MidaRio\\cloud-download.png";
                filename = Path.GetFileName(img);
                if (!File.Exists(pastausuario + "\\MidaRio\\cloud-download.png"))
                {
                    savePath = pastausuario + "\\MidaRio\\" + filename;
                    HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(img);
                    if (configuracoes.UsarProxy)
                    {
                        myproxy = new WebProxy("http://" + configuracoes.ServidorProxy + ":" + configuracoes.PortaProxy);
                        myproxy.UseDefaultCredentials = true;
                        request.Proxy = myproxy;
                        if (configuracoes.UsuarioProxy != "" && configuracoes.SenhaProxy != "")
                        {
                            myproxy.Credentials = new NetworkCredential(configuracoes.UsuarioProxy, configuracoes.SenhaProxy);
                        }
                    }
                    else if (!configuracoes.UsarProxyWindows)
                    {
                        request.Proxy = null;
                    }
                    // Same download pattern as loading.gif: buffer into memory, close the
                    // response, then decode and save.
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    Stream stream = response.GetResponseStream();
                    MemoryStream ms = new MemoryStream();
                    stream.CopyTo(ms);
                    response.Close();
                    ms.Position = 0;
                    stream = ms;
                    Image image = Image.FromStream(stream);
                    image.Save(savePath.Replace('\\', Path.DirectorySeparatorChar));
                }

                // Emojis are fetched only when all three icon steps above finished without an
                // exception.
                Emojis e = new Emojis();
                e.baixarEmojis();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
            return false;
        }
        /// <summary>
        /// Gets the logo URL for the user, downloads the file once, records its name in the
        /// settings and shows it in three picture boxes. Only a response containing jpg, png or gif
        /// is acted on; any other text leaves the boxes unchanged. It always returns false.
        /// </summary>
        public bool getLogo(string usuario)
        {
            try
            {
                WebClient client = new WebClient();
                if (configuracoes.UsarProxy)
                {
                    myproxy = new WebProxy("http://" + configuracoes.ServidorProxy + ":" + configuracoes.PortaProxy);
                    myproxy.UseDefaultCredentials = true;
                    client.Proxy = myproxy;
                    if (configuracoes.UsuarioProxy != "" && configuracoes.SenhaProxy != "")
                    {
                        myproxy.Credentials = new NetworkCredential(configuracoes.UsuarioProxy, configuracoes.SenhaProxy);
                    }
                }
                else if (!configuracoes.UsarProxyWindows)
                {
                    client.Proxy = null;
                }
                string s = client.DownloadString("http://www.mensageiro.example/admin/webservice/getlogo/" + usuario);
                string filename = null;
                string pastausuario = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                // The file name is the last path segment of the returned URL and is used both as
                // the local file name and as the stored Logo value.
                filename = Path.GetFileName(s);
                String savePath = pastausuario + "\\MidaRio\\" + configuracoes.Logo;
                if (s.Contains("jpg") || s.Contains("png") || s.Contains("gif"))
                {
                    System.Uri url = new System.Uri(s);
                    savePath = pastausuario + "\\MidaRio\\" + configuracoes.Logo;
                    filename = Path.GetFileName(s);
                    // Whether to download depends on the file name from the server, not on the
                    // stored Logo. A logo with a new name is fetched, while one with the same name
                    // is never refreshed.
                    if (!File.Exists(pastausuario + "\\MidaRio\\" + filename))
                    {
                        savePath = pastausuario + "\\MidaRio\\" + filename;

                        HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(s);
                        if (configuracoes.UsarProxy)
                        {
                            myproxy = new WebProxy("http://" + configuracoes.ServidorProxy + ":" + configuracoes.PortaProxy);
                            myproxy.UseDefaultCredentials = true;
                            request.Proxy = myproxy;
                            if (configuracoes.UsuarioProxy != "" && configuracoes.SenhaProxy != "")
                            {
                                myproxy.Credentials = new NetworkCredential(configuracoes.UsuarioProxy, configuracoes.SenhaProxy);
                            }
                        }
                        else if (!configuracoes.UsarProxyWindows)
                        {
                            request.Proxy = null;
                        }
                        HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                        Image image = Image.FromStream(response.GetResponseStream());
                        image.Save(savePath.Replace('\\', Path.DirectorySeparatorChar));
                        response.Close();
                        configuracoes.Logo = filename;
                        configuracoes.SaveToFile();
                    }
                    // Covers a logo whose file already exists locally but is not the stored one.
                    // Example: the server returns a URL ending in logo.png, the stored Logo is
                    // old.png and logo.png is on disk; nothing is downloaded, savePath moves from
                    // old.png to logo.png and the setting is updated. In every branch savePath
                    // ends up naming the server's file.
                    if (configuracoes.Logo != filename)
                    {
                        savePath = pastausuario + "\\MidaRio\\" + filename;
                        configuracoes.Logo = filename;
                        configuracoes.SaveToFile();
                    }
                    // Image.FromFile keeps the file open for as long as each Image exists, so
                    // these three separate loads hold the logo file while the boxes show it.
                    pictureBox2.Image = Image.FromFile(savePath.Replace('\\', Path.DirectorySeparatorChar));
                    pictureBox2.BackgroundImage = null;
                    pictureBox2.SizeMode = PictureBoxSizeMode.StretchImage;
                    pictureBox3.Image = Image.FromFile(savePath.Replace('\\', Path.DirectorySeparatorChar));
                    pictureBox3.BackgroundImage = null;
                    pictureBox3.SizeMode = PictureBoxSizeMode.StretchImage;
                    pictureBox7.Image = Image.FromFile(savePath.Replace('\\', Path.DirectorySeparatorChar));
                    pictureBox7.BackgroundImage = null;
                    pictureBox7.SizeMode = PictureBoxSizeMode.StretchImage;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
            return false;
        }
        /// <summary>
        /// Fetches an HTML colour for the user and paints the login, main and connecting panels
        /// with it, clearing their background images so the colour shows. A response without # is
        /// ignored. The colour string is saved to the settings only after the panels have been
        /// updated. It always returns false.
        /// </summary>
        public bool getBgColor(string usuario)
        {
            try
            {
                    WebClient client = new WebClient();
                    if (configuracoes.UsarProxy)
                    {
                        myproxy = new WebProxy("http://" + configuracoes.ServidorProxy + ":" + configuracoes.PortaProxy);
                        myproxy.UseDefaultCredentials = true;
                        client.Proxy = myproxy;
                        if (configuracoes.UsuarioProxy != "" && configuracoes.SenhaProxy != "")
                        {
                            myproxy.Credentials = new NetworkCredential(configuracoes.UsuarioProxy, configuracoes.SenhaProxy);
                        }
                    }
                    else if (!configuracoes.UsarProxyWindows)
                    {
                        client.Proxy = null;
                    }
			    string s = client.DownloadString("http://www.mensageiro.example/admin/webservice/getbgcolor/" + usuario);
                    if (s.Contains("#"))
                    {
                        //CUSTOMIZAÇÃO
                        Color c = ColorTranslator.FromHtml(s);
                        panel1.BackgroundImage = null;
                        panel2.BackgroundImage = null;
                        panelConectando.BackColor = c;
                        panelConectando.BackgroundImage = null;
                        panel1.BackColor = c;
                        panel2.BackColor = c;
                        configuracoes.BgColor = s;
                        configuracoes.SaveToFile();
                    }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
            return false;
        }
        /// <summary>
        /// Returns the server address from the web service and stores it in the settings. It
        /// returns an empty string when the request fails or the response is empty or not a
        /// well-formed URI string.
        /// </summary>
        public string getServer(string usuario)
        {
            string s = "";
            try
            {
                WebClient client = new WebClient();
                if (configuracoes.UsarProxy)
                {
                    myproxy = new WebProxy("http://" + configuracoes.ServidorProxy + ":" + configuracoes.PortaProxy);
                    myproxy.UseDefaultCredentials = true;
                    client.Proxy = myproxy;
                    if (configuracoes.UsuarioProxy != "" && configuracoes.SenhaProxy != "")
                    {
                        myproxy.Credentials = new NetworkCredential(configuracoes.UsuarioProxy, configuracoes.SenhaProxy);
                    }
                }
                else if (!configuracoes.UsarProxyWindows)
                {
                    client.Proxy = null;
                }
                string resposta = client.DownloadString("http://www.mensageiro.example/admin/webservice/getserver/" + usuario);
                // RelativeOrAbsolute accepts relative strings as well as absolute URIs, so a plain
                // host name with no scheme also passes.
                if (resposta != null && resposta.Length > 0 && System.Uri.IsWellFormedUriString(resposta, UriKind.RelativeOrAbsolute))
                {
                    configuracoes.Servidor = resposta;
                    s = resposta;
                    configuracoes.SaveToFile();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
            return s;
        }
        /// <summary>
        /// Runs when the XMPP connection closes, whether the user asked for it or not. It marks the
        /// credentials as invalid if the last received XML reported host-unknown, resets the
        /// contact state and tree, and either leaves the login panel showing or switches to the
        /// connecting panel and starts the reconnect timer.
        /// </summary>
        private void Conexao_OnClose(object sender)
        {
            // Connection events can arrive on a non-UI thread. The handler re-posts itself with
            // BeginInvoke, which does not wait, and returns so that the controls below are only
            // touched on the UI thread.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new ObjectHandler(Conexao_OnClose), new object[] { sender });
                return;
            }
            try
            {
                bool isHostUnknown = false;
                // Scans every stored recent XML string. A single entry that contains host-unknown
                // is enough to treat the login as rejected.
                for(int i = 0; i < lastxml.Length; i++)
                {
                    if (lastxml[i] != null)
                    {
                        if (lastxml[i].Contains("host-unknown"))
                        {
                            isHostUnknown = true;
                        }
                    }
                }
                if (isHostUnknown)
                {
                    // Setting _desconectar here makes the reconnect block below skip this close,
                    // so a rejected user is not reconnected in a loop.
                    _desconectar = true;
                    usuarioesenhainvalidos = true;
                    Conexao.SocketDisconnect();
                    // Only for an admin user, a warning is shown, and the admin web page opens
                    // once it is confirmed with OK.
                    if (isAdmin(textBox1.Text.ToString()))
                    {
                        if (MessageBox.Show(Textos.vocenaocadastrouusuarios, Textos.loginincorreto, MessageBoxButtons.OK, MessageBoxIcon.Warning) == DialogResult.OK)
                        {
                            System.Diagnostics.Process.Start("https://www.mensageiro.example/admin");
                        }
                    }
                }
                // Every contact, tree-node and conference map is cleared together, so the next
                // login rebuilds them from an empty state. carregado goes back to false so stored
                // messages can load again after the next roster load.
                TreeView1.Nodes.Clear();
                _usuariosJid.Clear();
                usuarios.Clear();
                nos_usuario.Clear();
                nos_unidade.Clear();
                usuariosJid.Clear();
                usuariosRosterItem.Clear();
                nos_conferencias.Clear();
                conferencias.Clear();
                carregado = false;
                panel3.Visible = false;
                panelConectando.Visible = false;
                panel1.Visible = true;
                menuConectadoEnabled(false);
                if (usuarioesenhainvalidos)
                {
                    panel4UsuarioeSenhaIncorretos.Visible = true;
                    
                }
                // Only an unexpected close reaches this block. It resets both roster counters and
                // the progress bar so the completion test in VcardResult starts over, and starts
                // the reconnect timer at 10 seconds.
                if (!_desconectar)
                {
                    panelConectando.Visible = true;
                    panel3.Visible = false;
                    panel1.Visible = false;
                    label3.Text = "Não conectado! Reconectando...";
                    label3.Visible = true;
                    ConexaoTimer.Interval = 10000;
                    ConexaoTimer.Start();
                    exibirMensagensArmazenadas = false;
                    QuantidadeRosterItem = 0;
                    progressBar1.Value = 0;
                    QuantidadeRosterItemProgressbar = 0;
                    Conexao.SocketDisconnect();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
            // A separate try keeps the open chat and group-chat windows marked as disconnected
            // even when the reset above throws. Windows that are disposed or have null entries are
            // skipped.
            try
            {
                foreach (KeyValuePair<String, JanelaChat> kvp in janelasChat)
                {
                    if (kvp.Key != null && kvp.Value != null && kvp.Value.IsDisposed == false)
                    {
                        kvp.Value.setConectado(false);
                    }
                }
                foreach (KeyValuePair<String, JanelaMUC> kvp in _janelasMUC)
                {
                    if (kvp.Key != null && kvp.Value != null && kvp.Value.IsDisposed == false)
                    {
                        kvp.Value.setConectado(false);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        private void Conexao_OnRosterStart(object sender)
        {
            if (this.InvokeRequired)
            {
                // The re-posted call passes the form itself as sender, and the handler does not
                // read sender.
                this.BeginInvoke(new ObjectHandler(Conexao_OnRosterStart), new object[] { this });
                return;
            }
            label4.Text = Textos.carregandocontatos;
            Console.WriteLine("ROSTER START EVENT");
        }

        /// <summary>
        /// Updates a contact's status and tree icon from a presence stanza and ignores all presence
        /// once a disconnect was requested. Status and image index use the same codes: 0 offline, 1
        /// available, 2 do not disturb, 3 away.
        /// </summary>
        private void Conexao_OnPresence(object sender, Presence pres)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new OnPresenceDelegate(Conexao_OnPresence), new object[] { sender, pres });
                return;
            }
            if (!(_desconectar))
            {
                if (pres.From != null)
                {
                    if (pres.From.Bare != null)
                    {

                        try
                        {
                            TreeNode no_pai;
                            // The Favoritos group node is created on the first presence after the
                            // tree is cleared, put at the top, and cached in nos_unidade so later
                            // presences reuse it.
                            if (!nos_unidade.ContainsKey("Favoritos"))
                            {
                                no_pai = new TreeNode();
                                no_pai = TreeView1.Nodes.Add("Favoritos", "- Favoritos -");
                                TreeView1.TopNode = no_pai;
                                no_pai.ImageIndex = 5;
                                no_pai.SelectedImageIndex = 5;
                                no_pai.ToolTipText = Textos.abrirfavoritos;
                                nos_unidade.Add("Favoritos", no_pai);
                            }
                            else
                            {
                                no_pai = nos_unidade["Favoritos"];
                            }
                            // Users are keyed by bare JID, so every resource of one account shares
                            // a single Usuario, and the latest presence decides its Resource. A
                            // sender seen for the first time is added as offline.
                            Usuario u = null;
                            if (usuarios.ContainsKey(pres.From.Bare))
                            {
                                u = usuarios[pres.From.Bare];
                                u.Resource = pres.From.Resource;
                            }
                            else
                            {
                                u = new Usuario();
                                u.Login = pres.From.Bare;
                                u.Resource = pres.From.Resource;
                                u.Status = 0;
                                usuarios.Add(pres.From.Bare, u);
                            }

                            // Presence types other than available and unavailable, such as
                            // subscription requests, can still create the user here but change
                            // neither status nor icon.
                            if (pres.Type == agsXMPP.protocol.client.PresenceType.available)
                            {
                                if (pres.Show == ShowType.away)
                                {
                                    u.Status = 3;
                                }
                                else if (pres.Show == ShowType.dnd)
                                {
                                    u.Status = 2;
                                }
                                else
                                {
                                    u.Status = 1;
                                }
                            }

                            // Icons change only for contacts that already have a node from the
                            // roster, and the copy under Favoritos is updated when it has a child
                            // with the same bare-JID key.
                            if (nos_usuario.ContainsKey(pres.From.Bare))
                            {
                                TreeNode no = nos_usuario[pres.From.Bare];
                                if (pres.Type == agsXMPP.protocol.client.PresenceType.available)
                                {
                                    if (pres.Show == ShowType.away)
                                    {
                                        no.SelectedImageIndex = 3;
                                        no.ImageIndex = 3;
                                        if (u != null)
                                        {
                                            u.Status = 3;
                                        }

                                        //ATUALIZAR USUARIO NA LISTA DE FAVORITOS
                                        if (no_pai.Nodes.ContainsKey(pres.From.Bare))
                                        {
                                            no_pai.Nodes[pres.From.Bare].SelectedImageIndex = 3;
                                            no_pai.Nodes[pres.From.Bare].ImageIndex = 3;
                                        }
                                    }
                                    else if (pres.Show == ShowType.dnd)
                                    {
                                        if (u != null)
                                        {
                                            u.Status = 2;
                                        }


                                        no.SelectedImageIndex = 2;
                                        no.ImageIndex = 2;
                                        //ATUALIZAR USUARIO NA LISTA DE FAVORITOS
                                        if (no_pai.Nodes.ContainsKey(pres.From.Bare))
                                        {
                                            no_pai.Nodes[pres.From.Bare].SelectedImageIndex = 2;
                                            no_pai.Nodes[pres.From.Bare].ImageIndex = 2;
                                        }
                                    }
                                    else
                                    {
                                        if (u != null)
                                        {
                                            u.Status = 1;
                                        }
                                        no.SelectedImageIndex = 1;
                                        no.ImageIndex = 1;
                                        //ATUALIZAR USUARIO NA LISTA DE FAVORITOS
                                        if (no_pai.Nodes.ContainsKey(pres.From.Bare))
                                        {
                                            no_pai.Nodes[pres.From.Bare].SelectedImageIndex = 1;
                                            no_pai.Nodes[pres.From.Bare].ImageIndex = 1;
                                        }
                                    }
                                }
                                // Offline status is set only inside this block, so an unavailable
                                // presence from a contact with no tree node leaves its stored
                                // status as it was.
                                if (pres.Type == agsXMPP.protocol.client.PresenceType.unavailable)
                                {
                                    if (u != null)
                                    {
                                        u.Status = 0;
                                    }


                                    no.SelectedImageIndex = 0;
                                    no.ImageIndex = 0;
                                    //ATUALIZAR USUARIO NA LISTA DE FAVORITOS
                                    if (no_pai.Nodes.ContainsKey(pres.From.Bare))
                                    {
                                        no_pai.Nodes[pres.From.Bare].SelectedImageIndex = 0;
                                        no_pai.Nodes[pres.From.Bare].ImageIndex = 0;
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles incoming IQ stanzas, acting only on a stream-initiation set that offers a file.
        /// The transfer window runs on a new thread with its own message loop started by
        /// Application.Run, so it stays alive apart from the main window.
        /// </summary>
        private void Conexao_OnIq(object sender, agsXMPP.protocol.client.IQ iq)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new agsXMPP.protocol.client.IqHandler(Conexao_OnIq), new object[] { sender, iq });
                return;
            }
            if (iq != null)
            {
                if (iq.HasTag(typeof(SI)))
                {
                    if (iq.Type == agsXMPP.protocol.client.IqType.set)
                    {
                        SI inSI = iq.SelectSingleElement(typeof(SI)) as SI;
                        agsXMPP.protocol.extensions.filetransfer.File f = inSI.File;
                        if (f != null)
                        {
                            Console.WriteLine(f.Size.ToString());
                            Console.WriteLine(f.Name);
                            ThreadStart threadDelegate = delegate
                            {
                                Application.Run(new frmFileTransfer(Conexao, iq));
                            };
                            Thread newThread = new Thread(threadDelegate);
                            newThread.Start();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a connection error. It clears the same state as the close handler; when the
        /// disconnect was not requested it also shows a balloon tip, resets the roster counters and
        /// progress bar, starts the 10-second reconnect timer and closes the connection. The
        /// balloon timer starts only when the taskbar setting is on.
        /// </summary>
        private void Conexao_OnError(object sender, Exception ex)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new ErrorHandler(Conexao_OnError), new object[] { sender, ex });
                return;
            }
            try
            {
                TreeView1.Nodes.Clear();
                _usuariosJid.Clear();
                usuarios.Clear();
                nos_usuario.Clear();
                nos_unidade.Clear();
                usuariosJid.Clear();
                usuariosRosterItem.Clear();
                nos_conferencias.Clear();
                conferencias.Clear(); 
                carregado = false;
                if (!_desconectar)
                {
                    label3.Text = "Não conectado! Reconectando...";
                    label3.Visible = true;
                    if (configuracoes.mostrarBarraTarefas)
                    {
                        notifyIconTimer.Interval = 10000;
                        notifyIconTimer.Start();
                    }
                    notifyIcon1.BalloonTipText = "A conexão com o servidor não pode ser estabelecida!";
                    notifyIcon1.Visible = true;
                    
                    Console.WriteLine("SOCKETERROR: Erro de conexão: \r\n" + ex.Message + "\r\n" + ex.InnerException);
                    Console.WriteLine(ex.ToString());
                    ConexaoTimer.Interval = 10000;
                    ConexaoTimer.Start();
                    progressBar1.Value = 0;
                    QuantidadeRosterItem = 0;
                    QuantidadeRosterItemProgressbar = 0;
                    exibirMensagensArmazenadas = false;
                    Conexao.Close();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Handles one roster item. It raises the expected-reply counter, stores the contact under
        /// its bare JID, and for a contact seen for the first time creates an offline tree node and
        /// may request its vCard.
        /// </summary>
        private void Conexao_OnRosterItem(object sender, RosterItem item)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new XmppClientConnection.RosterHandler(Conexao_OnRosterItem), new object[] { sender, item });
                return;
            }
            if (item != null)
            {
                QuantidadeRosterItem++;
                // Maximum stays one above the item count, so the Value set in VcardResult, which
                // is the reply count before its increment, remains in range while replies arrive.
                progressBar1.Maximum = QuantidadeRosterItem + 1;
                
                if (!usuariosJid.ContainsKey(item.Jid.Bare))
                {
                    usuariosJid.Add(item.Jid.Bare, item.Jid);
                }
                if (!usuarios.ContainsKey(item.Jid.Bare))
                {
                    Usuario u = new Usuario();
                    usuarios.Add(item.Jid.Bare, u);
                    u.Login = item.Jid.Bare;
                    // Only a newly created user becomes the last contact received. VcardResult
                    // runs its completion test only once this is non-null.
                    ultimoContatoRecebido = u;
                }
                usuariosRosterItem[item.Jid.Bare] = item; // a roster push replaces the item (its groups)
                if (!nos_usuario.ContainsKey(item.Jid.Bare))
                {
                    TreeNode no = new TreeNode(item.Jid.Bare);
                    no.SelectedImageIndex = 0;
                    no.ImageIndex = 0;
                    nos_usuario.Add(item.Jid.Bare, no);
                    OperatingSystem osInfo = Environment.OSVersion;
                    // vCards are requested here only when the operating system's major version is
                    // 5 or lower. On later versions this path sends no request, so VcardResult is
                    // not reached from here.
                    if (osInfo.Version.Major <= 5)
                    {
                        VcardIq vc = new VcardIq(agsXMPP.protocol.client.IqType.get, new Jid(item.Jid.Bare));
                        this.Conexao.IqGrabber.SendIq(vc, VcardResult, null);
                    }
                }
            }

        }
        /// <summary>
        /// Callback for a vCard request. It fills a Usuario from the reply, refreshes the logged-in
        /// user's labels when the card is their own, passes the user to adicionaUsuario, and counts
        /// the reply toward showing the list. Once enough replies have arrived it shows the
        /// contacts, loads bookmarks and, the first time only, stored messages.
        /// </summary>
        private void VcardResult(object sender, IQ iq, object data)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new agsXMPP.IqCB(VcardResult), new object[] { sender, iq, data });
                return;
            }
            try
            {
                Usuario u = null;
                if (iq.Type == agsXMPP.protocol.client.IqType.result)
                {
                    if (iq.From != null)
                    {
                        // A sender not yet in usuarios gets a new offline Usuario, and it is not
                        // added to usuarios at this step.
                        if (!usuarios.ContainsKey(iq.From.Bare))
                        {
                            u = new Usuario();
                            u.Status = 0;
                        }
                        else
                        {
                            u = usuarios[iq.From.Bare];
                        }
                        Vcard vc = iq.Vcard;
                        if (vc != null)
                        {
                            if (vc.Organization != null)
                            {
                                u.Unidade = vc.Organization.Name;
                                u.Setor = vc.Organization.Unit;
                                // The unit phone is read from a TEL child of the organisation
                                // element when one is present.
                                if (vc.Organization.HasTag("TEL"))
                                {
                                    u.UnidadeTelefone = vc.Organization.SelectSingleElement("TEL").Value;
                                }
                            }
                            u.Login = iq.From.Bare;
                            u.Nome = vc.Fullname;
                            // For the user's own card the permission flags are copied from the
                            // current _usuario onto the new object before replacing it, so they
                            // survive the vCard refresh.
                            if (u.Login == Conexao.MyJID.Bare)
                            {
                                u.AcessoRemoto = _usuario.AcessoRemoto;
                                u.ChamarAtencao = _usuario.ChamarAtencao;
                                u.JanelaFixa = _usuario.JanelaFixa;
                                u.MensagemGlobal = _usuario.MensagemGlobal;
                                u.Transferencia = _usuario.Transferencia;
                                _usuario = u;
                                label5.Text = _usuario.Nome;
                                label6.Text = _usuario.Login;
                                if (usuarios.ContainsKey(_usuario.Login))
                                {
                                    usuarios[_usuario.Login].Nome = _usuario.Nome;
                                }
                            }
                        }
                        else
                        {
                            // PESSOAS FORA DA EMPRESA
                            u.Nome = iq.From.Bare;
                            u.Unidade = "Outra";
                            u.Setor = "Sem Setor";
                            u.Login = iq.From.Bare;
                        }
                        adicionaUsuario(u);
                    }

                    // Covers a reply to the user's own vCard request that has no From and is
                    // addressed to the logged-in JID. Unlike the branch above, a missing vCard
                    // here leaves the fields untouched.
                    if (iq.From == null && iq.To.Bare == jid.Bare)
                    {
                        //MEU USUARIO

                        if (!usuarios.ContainsKey(iq.To.Bare))
                        {
                            u = new Usuario();
                            u.Status = 0;
                        }
                        else
                        {
                            u = usuarios[iq.To.Bare];
                        }
                        Vcard vc = iq.Vcard;
                        if (vc != null)
                        {
                            if (vc.Organization != null)
                            {
                                u.Unidade = vc.Organization.Name;
                                u.Setor = vc.Organization.Unit;
                                if (vc.Organization.HasTag("TEL"))
                                {
                                    u.UnidadeTelefone = vc.Organization.SelectSingleElement("TEL").Value;
                                }
                            }
                            u.Login = iq.To.Bare;
                            u.Nome = vc.Fullname;
                            if (u.Login == Conexao.MyJID.Bare)
                            {
                                u.AcessoRemoto = _usuario.AcessoRemoto;
                                u.ChamarAtencao = _usuario.ChamarAtencao;
                                u.JanelaFixa = _usuario.JanelaFixa;
                                u.MensagemGlobal = _usuario.MensagemGlobal;
                                u.Transferencia = _usuario.Transferencia;
                                _usuario = u;
                                label5.Text = _usuario.Nome;
                                label6.Text = _usuario.Login;
                                if (usuarios.ContainsKey(_usuario.Login))
                                {
                                    usuarios[_usuario.Login].Nome = _usuario.Nome;
                                }
                            }
                        }
                        adicionaUsuario(u);
                    }
                }
                else if (iq.Type == agsXMPP.protocol.client.IqType.error)
                {
                    // An error reply lowers the expected count, so a contact whose vCard fails
                    // does not hold back the list. u stays null, so the completion test is skipped
                    // for this reply even though the reply counter still advances below.
                    QuantidadeRosterItem--;
                }
                // Post-increment: the bar shows the number of replies before this one, and the
                // counter then counts this reply.
                progressBar1.Value = QuantidadeRosterItemProgressbar++;
                if (u != null && ultimoContatoRecebido != null)
                {
                    // Completion test. Each roster item raises QuantidadeRosterItem by one and
                    // each error reply lowers it by one, so the test passes once the replies
                    // outnumber the items that are still expected. For example, with 3 roster
                    // items and no errors it does not fire on the third reply (the counter becomes 3
                    // and 3 < 3 is false) but on the fourth. Changing either counter
                    // shifts when the list is shown.
                    if (QuantidadeRosterItem < QuantidadeRosterItemProgressbar)
                    {
                        // The counters and progress bar are reset so that a later roster push
                        // starts a new count. carregado keeps stored messages from loading a
                        // second time on that same connection.
                        exibirContatos();
                        atualizaVcardJanelasChat();
                        progressBar1.Value = 0;
                        QuantidadeRosterItem = 0;
                        QuantidadeRosterItemProgressbar = 0;
                        progressBar1.Visible = false;
			getBookmarks();
                        if (exibirMensagensArmazenadas && carregado == false)
                        {
                            
                            carregarMensagens();
                        }
                        carregado = true;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }
    }
}
