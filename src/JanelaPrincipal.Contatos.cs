/*
 * Builds and maintains the contact tree and user caches, and reacts to connection, idle, power and
 * session events. When the roster ends or atualiza runs, available presence is sent and a vcard
 * list is requested from the webservice. onVcardsConcluida turns that list into Usuario records
 * and tree nodes through adicionaUsuario, grouping by unidade (and by setor when that ordering is
 * set), and adds favourites. After the last item it shows the list, refreshes chat windows, loads
 * bookmarks and reopens stored conversations, then drops users missing from the list. The
 * dictionaries usuarios, nos_usuario, nos_unidade, _usuariosJid and usuariosJid are shared state:
 * error handlers clear them all and schedule a reconnect through ConexaoTimer. Most connection
 * handlers re-post themselves to the UI thread before touching controls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Serialization;
using agsXMPP;
using agsXMPP.protocol;
using agsXMPP.protocol.client;
using agsXMPP.protocol.iq.@private;
using agsXMPP.Xml.Dom;
using XMPPClienteRallevia;
using XMPPClienteRallevia.Webservice;
using XMPPClienteRallevia.Contatos;
using XMPPClienteRallevia.Mensagens;
using Microsoft.Win32;

namespace XMPPClienteRallevia
{
    public partial class JanelaPrincipal : Form
    {

        /// <summary>
        /// Pushes the current Usuario record from usuarios into each open, undisposed chat window,
        /// matched by the window's remote login. Windows whose login has no entry in usuarios keep
        /// their old data. Any exception is logged to the console, and it ends the loop for the
        /// remaining windows.
        /// </summary>
        private void atualizaVcardJanelasChat()
        {
            try
            {
                string c_jid;
                foreach (KeyValuePair<string, JanelaChat> chat in _janelasChat)
                {
                    if (chat.Value != null && !chat.Value.IsDisposed)
                    {
                        if (chat.Value.getUsuarioRemoto() != null && chat.Value.getUsuarioRemoto().Login != null)
                        {
                            c_jid = chat.Value.getUsuarioRemoto().Login;
                            if (usuarios.ContainsKey(c_jid))
                            {
                                chat.Value.atualizaUsuarioRemoto(usuarios[c_jid]);
                            }

                        }
                    }
                }

            }
            catch (Exception e) { Console.WriteLine(e.ToString()); }
        }

        private void Conexao_OnPrivateResult(object sender, IQ iq, object data)
        {
            // Private-storage results can arrive on the connection's thread, so the call is
            // re-posted with BeginInvoke and this pass returns at once.
            if (this.InvokeRequired)
            {
                IqCB d = new IqCB(Conexao_OnPrivateResult);
                this.BeginInvoke(d, new object[] { sender, iq, data });
                return;
            }
            UsuarioPrivado u = new UsuarioPrivado();

            if (iq.Type == agsXMPP.protocol.client.IqType.result)
            {
                Private p = iq.Query as Private;
                if (p.HasChildElements)
                {

                    // Reads the login, nome, unidade and setor child tags of the stored
                    // UsuarioPrivado element into its own typed properties.
                    UsuarioPrivado up = p.SelectSingleElement(typeof(UsuarioPrivado)) as UsuarioPrivado;
                    Console.WriteLine("LOGIN:" + up.GetTag("login"));
                    up.Login = up.GetTag("login");
                    up.Nome = up.GetTag("nome");
                    up.Unidade = up.GetTag("unidade");
                    up.Setor = up.GetTag("setor");

                }

            }

        }

        private void Conexao_OnRosterEnd(object sender)
        {
            // Re-posted to the UI thread. The re-posted call passes the form itself as sender, and
            // that argument is not read here.
            if (this.InvokeRequired)
            {
                ObjectHandler d = new ObjectHandler(Conexao_OnRosterEnd);
                this.BeginInvoke(d, new object[] { this });
                return;
            }

            if (nos_unidade.ContainsKey("Favoritos"))
            {
                favoritos = new TreeNode("Favoritos");

            }

            // ShowType.NONE sends a plain available presence with no show value.
            Conexao.Show = ShowType.NONE;
            Conexao.SendMyPresence();

            // The handler is subscribed before the request so that a completion raised during
            // buscarVcardsEvent is still received. onVcardsConcluida removes it again once it has
            // run, so each request is paired with one subscription.
            webservice.BuscaVcardsEventHandler += new EventHandler<BuscarVcardsEventArgs>(onVcardsConcluida);
            webservice.buscarVcardsEvent();
            
        }

        /// <summary>
        /// Merges the webservice vcard list into the user caches and the tree. It runs once per
        /// request and unsubscribes itself at the end, including after an exception. Counters
        /// QuantidadeRosterItem and QuantidadeRosterItemProgressbar drive both the progress bar and
        /// detection of the last item. That last item triggers the one-time finishing steps.
        /// </summary>
        public void onVcardsConcluida(object sender, BuscarVcardsEventArgs e)
        {
            Funcoes funcoes = new Funcoes();
            try
            {
                if (this.InvokeRequired)
                {
                    // Invoke is synchronous, so the webservice thread waits while the UI thread
                    // processes the whole list. The inner call does its own unsubscribe, which is
                    // why this pass returns straight away.
                    MethodInvoker d = delegate
                    {
                        onVcardsConcluida(sender, e);
                    };
                    this.Invoke(d);
                    return;
                }

                VcardsList listaUsuarios = e.vcardsList;
                // A null list skips all processing and only removes the handler.
                if (listaUsuarios != null)
                {
                    progressBar1.Maximum = listaUsuarios.vcards.Count;
                    QuantidadeRosterItem = listaUsuarios.vcards.Count;
                    foreach (UserInfoObj user in listaUsuarios.vcards)
                    {
                        Usuario usuariox;
                        // A user not yet known starts with Status 0, which the legend in
                        // adicionaUsuario gives as unavailable. A known user is reused, so its
                        // current status is kept.
                        if (!usuarios.ContainsKey(user.jid))
                        {
                            usuariox = new Usuario();
                            usuariox.Status = 0;
                            usuariox.Unidade = funcoes.utf8map(user.unidade);
                            usuariox.Setor = funcoes.utf8map(user.setor);
                            usuariox.Nome = funcoes.utf8map(user.nome);
                        }
                        else
                        {
                            usuariox = usuarios[user.jid];
                        }

                        string novaUnidade;
                        string novoSetor;
                        // Group data is refreshed only when unidade, setor and nome are all
                        // present. If a known user's unidade or setor changed, the old record is
                        // removed through removerUsuario. That call drops its tree nodes and cache
                        // entries and closes its chat window. A fresh Usuario carrying the old
                        // status then takes its place, so adicionaUsuario files it under the new
                        // group. Example: a user moving from unit A to unit B loses the node under
                        // A and gets a new node under B.
                        if (user.unidade != null && user.setor != null && user.nome != null)
                        {
                            novaUnidade = funcoes.utf8map(user.unidade);
                            novoSetor = funcoes.utf8map(user.setor);

                            if (usuariox.Unidade != null || usuariox.Setor != null)
                            {
                                if (usuariox.Unidade != novaUnidade || usuariox.Setor != novoSetor)
                                {
                                    //remove usuario;
                                    int statusantigo = usuariox.Status;
                                    removerUsuario(usuariox.Login);
                                    usuariox = new Usuario();
                                    usuariox.Status = statusantigo;
                                }
                            }
                            usuariox.Unidade = funcoes.utf8map(user.unidade);
                            usuariox.Setor = funcoes.utf8map(user.setor);
                            usuariox.Nome = funcoes.utf8map(user.nome);
                        }
                        usuariox.Login = user.jid;

                        // For the account logged in here, the permission flags are carried over
                        // from the current _usuario before the object replaces it and the header
                        // labels are refreshed.
                        if (usuariox.Login == Conexao.MyJID.Bare)
                        {

                            usuariox.AcessoRemoto = _usuario.AcessoRemoto;
                            usuariox.ChamarAtencao = _usuario.ChamarAtencao;
                            usuariox.JanelaFixa = _usuario.JanelaFixa;
                            usuariox.MensagemGlobal = _usuario.MensagemGlobal;
                            usuariox.Transferencia = _usuario.Transferencia;

                            _usuario = usuariox;
                            label5.Text = _usuario.Nome;
                            label6.Text = _usuario.Login;
                            if (usuarios.ContainsKey(_usuario.Login))
                            {
                                usuarios[_usuario.Login].Nome = _usuario.Nome;
                            }
                        }
                        // Post-increment: the first item sets the bar to 0 and the counter to 1,
                        // so after n items the counter equals n.
                        progressBar1.Value = QuantidadeRosterItemProgressbar++;

                        // A user replaced above was removed from usuarios, so this adds the new
                        // object under the same key.
                        if (!usuarios.ContainsKey(user.jid))
                        {
                            usuarios.Add(usuariox.Login, usuariox);
                        }

                        agsXMPP.Jid usuariojid = new agsXMPP.Jid(user.jid);
                        if (!_usuariosJid.ContainsKey(user.jid))
                        {
                            _usuariosJid.Add(user.jid, usuariojid);
                        }

                        // A node is created once per jid, with its icon index taken from Status 0
                        // to 3. Its text starts as the jid. adicionaUsuario sets the real text and
                        // the Name that later Find and ContainsKey lookups depend on.
                        TreeNode user_node;
                        if (!nos_usuario.ContainsKey(user.jid))
                        {
                            user_node = new TreeNode(user.jid);
                            user_node.SelectedImageIndex = 0;
                            user_node.ImageIndex = 0;
                            if (usuariox.Status == 1)
                            {
                                user_node.SelectedImageIndex = 1;
                                user_node.ImageIndex = 1;
                            }
                            if (usuariox.Status == 2)
                            {
                                user_node.SelectedImageIndex = 2;
                                user_node.ImageIndex = 2;
                            }
                            if (usuariox.Status == 3)
                            {
                                user_node.SelectedImageIndex = 3;
                                user_node.ImageIndex = 3;
                            }
                            nos_usuario.Add(user.jid, user_node);
                        }
                        else
                        {
                            user_node = nos_usuario[user.jid];
                        }


                        // This must run before adicionarFavoritos, because adicionaUsuario assigns
                        // the node's Name, and the favourites check looks the node up by that
                        // Name.
                        adicionaUsuario(usuariox);
                        if (user.favoritos == 1)
                        {
                            adicionarFavoritos(user_node);
                        }

                        // Once the counter reaches the total, the finishing steps run: the bar is
                        // hidden, the list is shown, chat windows are refreshed and the counters
                        // are reset for the next request. Bookmarks are then fetched. Stored
                        // conversations are reopened only if enabled and not yet loaded during
                        // this connection. The error handlers reset carregado.
                        if (usuariox != null && QuantidadeRosterItemProgressbar >= QuantidadeRosterItem)
                        {
                            progressBar1.Visible = false;
                            exibirContatos();
                            atualizaVcardJanelasChat();

                            progressBar1.Value = 0;
                            QuantidadeRosterItem = 0;
                            QuantidadeRosterItemProgressbar = 0;

                            getBookmarks();
                            if (exibirMensagensArmazenadas && !carregado)
                            {
                                carregarMensagens();
                            }
                            carregado = true;
                        }

                    }
                    // Any cached user whose login does not appear in the received list is
                    // collected and then removed. Collecting first avoids changing usuarios while
                    // iterating it. This runs after the finishing steps above, so those users were
                    // briefly part of the displayed list.
                    List<string> usuariosremover = new List<string>();
                    foreach (KeyValuePair<string, Usuario> k in usuarios)
                    {
                        bool remover = true;
                        foreach (UserInfoObj user in listaUsuarios.vcards)
                        {
                            if (user.jid == k.Value.Login)
                            {
                                remover = false;
                            }
                        }
                        if (remover)
                        {
                            usuariosremover.Add(k.Value.Login);
                        }
                    }
                    foreach (string u in usuariosremover)
                    {
                        removerUsuario(u);
                    }
                }
                // Removing a freshly created delegate works because delegate equality compares
                // target and method, so it matches the one added in Conexao_OnRosterEnd or
                // atualiza.
                webservice.BuscaVcardsEventHandler -= new EventHandler<BuscarVcardsEventArgs>(onVcardsConcluida);
            }
            catch (Exception error)
            {
                Console.WriteLine(error.ToString());
                // The handler is also removed on failure, so a later request does not run this
                // method twice.
                webservice.BuscaVcardsEventHandler -= new EventHandler<BuscarVcardsEventArgs>(onVcardsConcluida);
            }
        }
        /// <summary>
        /// Copies a user node into the Favoritos group once. It expects nos_unidade to already hold
        /// the Favoritos node that atualiza creates. The copy is a clone because a TreeNode can
        /// have only one parent. Duplicates are detected by Name, which the clone keeps.
        /// </summary>
        private void adicionarFavoritos(TreeNode user_node)
        {
            if (_usuariosJid.ContainsKey(user_node.Name))
            {
                TreeNode fav_node = nos_unidade["Favoritos"];
                bool add = true;
                foreach (TreeNode n in fav_node.Nodes)
                {
                    if (n.Name == user_node.Name)
                    {
                        add = false;
                    }
                }
                if (add)
                {
                    TreeNode new_node = (TreeNode)user_node.Clone();
                    fav_node.Nodes.Add(new_node);

                }
            }
        }

        /*
         * Exibe a lista de contatos e retira a mensagem
         */
        private void exibirContatos()
        {
            // Sorts the tree and expands it if the settings ask for that. The panel toggles leave
            // panel3 and the tree visible and panel1 and panelConectando hidden. Every chat and
            // MUC window is then marked connected.
            TreeView1.Sort();
            if (configuracoes.listaContatosExpandida)
            {
                TreeView1.ExpandAll();

            }
            label3.Visible = false;
            panelConectando.Visible = false;
            panel1.Visible = true;
            menuConectadoEnabled(true);
            label5.Text = _usuario.Nome;
            label6.Text = _usuario.Login;
            label4.Text = "Efetuando conexão segura, aguarde...";
            TreeView1.Visible = true;
            panel1.Visible = false;
            panel3.Visible = true;
            panelConectando.Visible = false;
            try
            {
                foreach (KeyValuePair<string, JanelaChat> j in janelasChat)
                {
                    if (j.Key != null && j.Value != null)
                    {
                        j.Value.setConectado(true);
                    }
                }
                foreach (KeyValuePair<string, JanelaMUC> j in _janelasMUC)
                {
                    if (j.Key != null && j.Value != null && !j.Value.IsDisposed)
                    {
                        j.Value.setConectado(true);
                    }
                }
            }
            catch (Exception e) { Console.WriteLine(e.ToString()); }

        }

        /// <summary>
        /// Re-decodes text that was UTF-8 but had been read as code page 1252. The string is
        /// encoded as UTF-8, converted from UTF-8 to 1252 bytes, and those bytes are decoded as
        /// UTF-8. Example: the two characters "Ã©" become UTF-8 bytes C3 83 C2 A9, which convert to
        /// 1252 bytes C3 A9, which decode as "é".
        /// </summary>
        private String decodeUTF8String(string utf8Str)
        {
            Encoding ISO = Encoding.GetEncoding("ISO-8859-1");
            Encoding CP1252 = Encoding.GetEncoding(1252); // windows encoding
            Encoding UTF8 = Encoding.UTF8;
            byte[] utf8Bytes = UTF8.GetBytes(utf8Str);
            byte[] isoBytes = Encoding.Convert(UTF8, CP1252, utf8Bytes);
            UTF8Encoding utf8 = new UTF8Encoding();
            string unTainted = utf8.GetString(isoBytes);

            return unTainted;
        }

        /*
         * Carrega mensagens de cada usuario salvas no xml
         */

        private void carregarMensagens()
        {
            try
            {
                // The login is set before loading so that contatosDB reads this user's own file.
                contatosDB.usuario = _usuario.Login;
                contatosDB.LoadFromFile();
                if (contatosDB.contatos != null)
                {
                    foreach (Contato c in contatosDB.contatos)
                    {
                        // Only contacts flagged NaoArquivada get a chat window reopened. Errors
                        // are only logged, so a bad file leaves the list working.
                        if (c.NaoArquivada)
                        {
                            abrirJanelaChatNaoArquivada(c.Jid);
                        }
                    }
                }
            }
            catch (Exception error)
            {
                Console.WriteLine(error.ToString());
            }
        }
        /// <summary>
        /// Replays stored messages from mensagemarmazenagem into history chat windows, but only for
        /// pairs that hasNaoArquivada reports as having unarchived messages. Each record becomes an
        /// XMPP Message whose XDelay stamp is the stored date. That marks it as delayed rather than
        /// live. Errors are shown in a message box and logged.
        /// </summary>
        private void carregarMensagensOLD()
        {
            try
            {
                mensagemarmazenagem.usuario = _usuario.Login;
                mensagemarmazenagem.LoadFromFile();
                if (mensagemarmazenagem.listademensagens != null)
                {

                    foreach (MensagemObjetoXML c in mensagemarmazenagem.listademensagens)
                    {
                        if (mensagemarmazenagem.hasNaoArquivada(c.De, c.Para))
                        {
                            agsXMPP.protocol.client.Message m = new agsXMPP.protocol.client.Message();
                            agsXMPP.Jid jidFrom = new agsXMPP.Jid(c.De);
                            agsXMPP.Jid jidTo = new agsXMPP.Jid(c.Para);
                            m.From = jidFrom;
                            m.To = jidTo;
                            m.Body = c.Mensagem;
                            if (m.XDelay == null) m.XDelay = new agsXMPP.protocol.x.Delay();
                            m.XDelay.Stamp = c.Data;
                            abrirJanelaChatHistorico(c.De, m);
                        }
                    }
                }
            }
            catch (Exception error)
            {
                MessageBox.Show("Erro carregando mensagens: " + error.Message);
                Console.WriteLine(error.ToString());
            }
        }
        /// <summary>
        /// Reloads the stored messages and replays every record whose sender or recipient has the
        /// same bare JID as jidfrom. Resources are ignored, so "a@host/pc" matches a record from
        /// "a@host/x". Each replayed message opens under the window keyed by the record's sender,
        /// c.De.
        /// </summary>
        private void carregarMensagensDe(agsXMPP.Jid jidfrom)
        {
            try
            {
                mensagemarmazenagem.usuario = _usuario.Login;
                mensagemarmazenagem.LoadFromFile();
                if (mensagemarmazenagem.listademensagens != null)
                {
                    foreach (MensagemObjetoXML c in mensagemarmazenagem.listademensagens)
                    {
                        agsXMPP.protocol.client.Message m = new agsXMPP.protocol.client.Message();
                        agsXMPP.Jid jidFrom = new agsXMPP.Jid(c.De);
                        agsXMPP.Jid jidTo = new agsXMPP.Jid(c.Para);
                        m.From = jidFrom;
                        m.To = jidTo;
                        m.Body = c.Mensagem;
                        if (m.XDelay == null) m.XDelay = new agsXMPP.protocol.x.Delay();
                        m.XDelay.Stamp = c.Data;
                        if (jidfrom.Bare == jidTo.Bare || jidfrom.Bare == jidFrom.Bare)
                        {
                            abrirJanelaChatHistorico(c.De, m);
                        }
                    }
                }
            }
            catch (Exception error)
            {
                MessageBox.Show("Erro carregando mensagens: " + error.Message);
                Console.WriteLine(error.ToString());
            }
        }

        private void Conexao_OnReadXml(object sender, string xml)
        {
            if (this.InvokeRequired)
            {
                XmlHandler d = new XmlHandler(Conexao_OnReadXml);
                this.BeginInvoke(d, new object[] { sender, xml });
                return;
            }
            Console.WriteLine("RECEBIDO:" + xml);
            // Keeps the last three received stanzas in lastxml as a ring buffer. The index cycles
            // 0, 1, 2, 0, so lastxml needs at least three slots.
            lastxml[lastxmlindex] = xml;
            if (lastxmlindex == 2) lastxmlindex = 0; else lastxmlindex++;

        }

        /// <summary>
        /// Marshals to the UI thread and logs each outgoing stanza to the console.
        /// </summary>
        private void Conexao_OnWriteXml(object sender, string xml)
        {
            if (this.InvokeRequired)
            {
                XmlHandler d = new XmlHandler(Conexao_OnWriteXml);
                this.BeginInvoke(d, new object[] { sender, xml });
                return;
            }
            Console.WriteLine("Enviado:" + xml);

        }
        /// <summary>
        /// Authentication failure: the connection is closed unless already disconnected.
        /// _desconectar is set so the socket and stream error handlers skip their automatic
        /// reconnect, and usuarioesenhainvalidos records the bad credentials. This handler is not
        /// re-posted to the UI thread and touches no controls.
        /// </summary>
        private void Conexao_OnAuthError(object sender, Element e)
        {

            if (Conexao.XmppConnectionState != XmppConnectionState.Disconnected)
            {
                Conexao.Close();
            }
            _desconectar = true;

            usuarioesenhainvalidos = true;
        }

        private void Conexao_OnSocketError(object sender, Exception ex)
        {
            if (this.InvokeRequired)
            {
                ErrorHandler d = new ErrorHandler(Conexao_OnSocketError);
                this.BeginInvoke(d, new object[] { sender, ex });
                return;
            }
            // All tree nodes and cached users, nodes, roster items and conferences are discarded,
            // so the next successful connection rebuilds them from scratch. Clearing carregado
            // allows stored conversations to be considered again after reconnecting.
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
            // Reconnection is scheduled only when the drop was not deliberate. ConexaoTimer fires
            // TimerEventProcessor after 3000 ms, and that method calls Conectar.
            // exibirMensagensArmazenadas is cleared, so stored conversations are not reopened
            // after this reconnect unless something sets it again.
            if (!_desconectar)
            {
                label3.Text = Textos.naoconectado;
                label3.Visible = true;
                if (configuracoes.mostrarBarraTarefas)
                {
                    // With the taskbar option on, notifyIconTimer is started at 10000 ms alongside
                    // the balloon text.
                    notifyIconTimer.Interval = 10000;
                    notifyIconTimer.Start();
                }
                notifyIcon1.BalloonTipText = Textos.conexaonaoestabelecida;
                notifyIcon1.Visible = true;
                Console.WriteLine("SOCKETERROR: Erro de conexão: \r\n" + ex.Message + "\r\n" + ex.InnerException);

                Console.WriteLine(ex.ToString());
                ConexaoTimer.Interval = 3000;
                ConexaoTimer.Start();
                exibirMensagensArmazenadas = false;
                Conexao.SocketDisconnect();
                Conexao.Close();
            }
        }
        /*
         * Metodo que reinicia a conexão caso caia, exibe mensagens de erro
         */
        private void Conexao_OnStreamError(object sender, Element e)
        {
            // Same teardown as the socket-error handler, wrapped in a try/catch. The reconnect
            // waits 10000 ms instead of 3000 ms.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new XmppElementHandler(Conexao_OnStreamError), new object[] { sender, e });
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
                conferencias.Clear();
                nos_conferencias.Clear();
                carregado = false;
                if (!_desconectar)
                {
                    label3.Text = Textos.naoconectado;
                    label3.Visible = true;
                    if (configuracoes.mostrarBarraTarefas)
                    {
                        notifyIconTimer.Interval = 10000;
                        notifyIconTimer.Start();
                    }
                    notifyIcon1.BalloonTipText = Textos.conexaonaoestabelecida;
                    notifyIcon1.Visible = true;
                    ConexaoTimer.Interval = 10000;
                    ConexaoTimer.Start();

                    exibirMensagensArmazenadas = false;
                    Conexao.SocketDisconnect();
                    Conexao.Close();
                }

            }
            catch (Exception error) { Console.WriteLine(error.ToString()); }
        }
        /// <summary>
        ///	Metodo timer que inicializa a conexão 
        /// </summary> 
        private void TimerEventProcessor(Object myObject, EventArgs myEventArgs)
        {

            try
            {
                // The timer is stopped first so it acts as a one-shot and cannot fire again while
                // Conectar runs. Conectar is still called if Stop throws.
                ConexaoTimer.Stop();

            }
            catch (Exception e) { Console.WriteLine(e.ToString()); }
            Conectar();
        }

        private void OciosoTimerEventProcessor(Object myObject, EventArgs myEventArgs)
        {
            // The threshold is compared directly with GetIdleTime, so both use the same unit. The
            // existing note reads it as 300 seconds. atualiza starts this check every 20000 ms.
            int segundosidle = 300000; // 300 segundos
            IdleTime i = new IdleTime();
            try
            {
                if (i.GetIdleTime() > segundosidle)
                {
                    // Going idle switches presence to away only once, and the guard stops the
                    // presence from being resent on every tick.
                    if (Conexao.Show != ShowType.away)
                    {
                        Conexao.Show = ShowType.away;
                        Conexao.SendMyPresence();
                        pictureBox4.Image = (new Avatar(_usuario.Nome, Avatar.Status.away)).avatar;
                    }

                }
                else
                {
                    // On activity, the status held in StatusAntigo is restored and the avatar
                    // follows it. Example: with StatusAntigo dnd, an idle period shows away, and
                    // the next active tick sends dnd again.
                    if (Conexao.Show != StatusAntigo)
                    {
                        Conexao.Show = StatusAntigo;
                        Conexao.SendMyPresence();

                        if (Conexao.Show == ShowType.away)
                        {
                            pictureBox4.Image = (new Avatar(_usuario.Nome, Avatar.Status.away)).avatar;
                        }
                        if (Conexao.Show == ShowType.dnd)
                        {
                            pictureBox4.Image = (new Avatar(_usuario.Nome, Avatar.Status.dnd)).avatar;
                        }
                        if (Conexao.Show == ShowType.NONE)
                        {
                            pictureBox4.Image = (new Avatar(_usuario.Nome, Avatar.Status.online)).avatar;
                        }
                    }
                }
            }
            catch (Exception error) { Console.WriteLine(error.ToString()); }
        }

        public void SystemEvents_PowerModeChanged(object myObject, PowerModeChangedEventArgs e)
        {
            // Suspend disconnects and resume reconnects. Other power modes are ignored.
            if (e.Mode == PowerModes.Suspend)
            {
                desconectarOnSuspend();
            }

            if (e.Mode == PowerModes.Resume)
            {
                Conectar();
            }
        }

        public void SystemEvents_SessionSwitchChanged(
            object myObject, SessionSwitchEventArgs e)
        {
            // Lock and logoff send away, and unlock and logon send available. StatusAntigo is set
            // each time, so the idle timer restores the matching status instead of overriding it.
            if (e.Reason == SessionSwitchReason.SessionLock)
            {
                Conexao.Show = ShowType.away;
                Conexao.SendMyPresence();
                StatusAntigo = ShowType.away;
                pictureBox4.Image = (new Avatar(_usuario.Nome, Avatar.Status.away)).avatar;
            }

            if (e.Reason == SessionSwitchReason.SessionUnlock)
            {

                Conexao.Show = ShowType.NONE;
                Conexao.SendMyPresence();

                StatusAntigo = ShowType.NONE;
                pictureBox4.Image = (new Avatar(_usuario.Nome, Avatar.Status.online)).avatar;


            }
            if (e.Reason == SessionSwitchReason.SessionLogoff)
            {
                Conexao.Show = ShowType.away;
                Conexao.SendMyPresence();
                StatusAntigo = ShowType.away;
                pictureBox4.Image = (new Avatar(_usuario.Nome, Avatar.Status.away)).avatar;
            }

            if (e.Reason == SessionSwitchReason.SessionLogon)
            {
                Conexao.Show = ShowType.NONE;
                Conexao.SendMyPresence();
                StatusAntigo = ShowType.NONE;
                pictureBox4.Image = (new Avatar(_usuario.Nome, Avatar.Status.online)).avatar;
            }
        }

        public void atualiza()
        {


            // The account's own node is registered in nos_usuario once. This lets the vcard pass
            // reuse it instead of creating a second node for the same JID.
            TreeNode userselfnode = new TreeNode(Conexao.MyJID.Bare);
            userselfnode.SelectedImageIndex = 0;
            userselfnode.ImageIndex = 0;

            if (!nos_usuario.ContainsKey(Conexao.MyJID.Bare))
            {
                nos_usuario.Add(Conexao.MyJID.Bare, userselfnode);
            }

            // The Favoritos root is created once. Nodes.Add(key, text) gives it the Name
            // "Favoritos", which the Find lookups and nos_unidade use. Later calls only pin it
            // back to the top.
            if (!nos_unidade.ContainsKey("Favoritos"))
            {

                TreeView1.BeginUpdate();
                no_favoritos = new TreeNode();
                no_favoritos = TreeView1.Nodes.Add("Favoritos", "- Favoritos -");
                Font f = new Font("Arial", 10, FontStyle.Bold);
                no_favoritos.NodeFont = f;
                TreeView1.TopNode = no_favoritos;
                no_favoritos.ImageIndex = 5;
                no_favoritos.SelectedImageIndex = 5;
                no_favoritos.ToolTipText = Textos.abrirfavoritos;
                nos_unidade.Add("Favoritos", no_favoritos);
                TreeView1.EndUpdate();
            }
            else
            {
                TreeView1.TopNode = no_favoritos;
            }
            // Starts the 20-second idle check, sends available presence and requests the vcard
            // list, subscribing first as Conexao_OnRosterEnd does.
            OciosoTimer.Interval = 20000;
            OciosoTimer.Start();
            Conexao.Show = ShowType.NONE;
            Conexao.SendMyPresence();

            webservice.BuscaVcardsEventHandler += new EventHandler<BuscarVcardsEventArgs>(onVcardsConcluida);
            webservice.buscarVcardsEvent();
        }

        public void adicionaUsuario2(object sender, agsXMPP.protocol.iq.roster.RosterItem item)
        {

        }
        /*
         * Insere usuario na lista de jtreeview
         */

        public void adicionaUsuario(Usuario usuariox)
        {
            /*
             * 4 - pasta fechada
             * 5 - pasta aberta
             * 0 - U - indisponivel
             * 1 - D - online
             * 2 - P - incomodado
             * 3 - A - ausente
             */

            TreeNode user_node=null;
            // An existing record is updated field by field, so the object already stored in
            // usuarios stays the same instance. When onVcardsConcluida passes that same instance,
            // the copy changes nothing.
            if (usuarios.ContainsKey(usuariox.Login))
            {
                usuarios[usuariox.Login].Login = usuariox.Login;
                usuarios[usuariox.Login].Nome = usuariox.Nome;
                usuarios[usuariox.Login].Setor = usuariox.Setor;
                usuarios[usuariox.Login].Unidade = usuariox.Unidade;
                usuarios[usuariox.Login].UnidadeTelefone = usuariox.UnidadeTelefone;
                usuarios[usuariox.Login].Status = usuariox.Status;
                usuarios[usuariox.Login].MensagemPessoal = usuariox.MensagemPessoal;
                usuarios[usuariox.Login].IdUsuario = usuariox.IdUsuario;
                usuarios[usuariox.Login].IdUnidade = usuariox.IdUnidade;
            }
            else
            {
                usuarios.Add(usuariox.Login, usuariox);
            }

            // The unidade root is looked up by name and created on first sight, with key equal to
            // Unidade, text Unidade plus a space, and the closed-folder icon 4. If Unidade is
            // null, no_unidade stays a new node that is not in the tree, and the user is attached
            // under it.
            TreeNode no_unidade = new TreeNode();
            if (usuariox.Unidade != null)
            {
                if (nos_unidade.ContainsKey(usuariox.Unidade))
                {
                    no_unidade = nos_unidade[usuariox.Unidade];
                }
                else
                {
                    // UnidadeTelefone needs at least 10 characters. Example: "1133334444" gives
                    // ddd "11" and "11-3333-4444". A shorter string throws an index exception,
                    // which is logged and does not stop the unidade node from being created.
                    string ddd = "";
                    try
                    {
                        if (usuariox != null)
                        {
                            string UnidadeTelefone = usuariox.UnidadeTelefone;
                            if (UnidadeTelefone != null)
                            {
                                ddd = UnidadeTelefone[0].ToString() + UnidadeTelefone[1].ToString();
                                string telefoneformatado = ddd + "-" + UnidadeTelefone[2].ToString() + UnidadeTelefone[3].ToString() + UnidadeTelefone[4].ToString() + UnidadeTelefone[5].ToString();
                                telefoneformatado = telefoneformatado + "-" + UnidadeTelefone[6].ToString() + UnidadeTelefone[7].ToString() + UnidadeTelefone[8].ToString() + UnidadeTelefone[9].ToString();
                            }
                        }
                    }
                    catch (Exception ex) { Console.WriteLine(ex.ToString()); }
                    TreeNode unidadenode = TreeView1.Nodes.Add(usuariox.Unidade, usuariox.Unidade+" ");
                    unidadenode.ImageIndex = 4;
                    unidadenode.SelectedImageIndex = 4;
                    unidadenode.ToolTipText = "Abrir lista de usuarios desta unidade";
                    nos_unidade.Add(usuariox.Unidade, unidadenode);
                    no_unidade = unidadenode;
                }
            }

            TreeNode setornode = no_unidade;

            // With ordering option 1, a setor level is inserted under the unidade, found by Name
            // equal to Setor and created bold if missing. Otherwise users sit directly under the
            // unidade.
            if (configuracoes.OrdenarListaContatos == 1)
            {
                bool adicionarsetornode = true;
                foreach (TreeNode n in no_unidade.Nodes)
                {
                    if (n.Name == usuariox.Setor)
                    {
                        adicionarsetornode = false;
                        setornode = n;
                    }
                }
                if (adicionarsetornode)
                {
                    TreeNode newsetornode = new TreeNode(usuariox.Setor);
                    Font fsetor = new Font("Arial", 10, FontStyle.Bold);
                    newsetornode.NodeFont = fsetor;
                    newsetornode.Name = usuariox.Setor;
                    newsetornode.ImageIndex = 4;
                    newsetornode.SelectedImageIndex = 4;
                    newsetornode.ToolTipText = "Abrir usuarios deste setor";

                    TreeView1.BeginUpdate();
                    setornode.Nodes.Add(newsetornode);
                    TreeView1.EndUpdate();
                    setornode = newsetornode;
                }
            }
            // The user is placed only if onVcardsConcluida already created its node. Contains
            // checks only this parent, so a node already filed here is not added twice.
            if (usuariox.Login != null && nos_usuario.ContainsKey(usuariox.Login))
            {
                user_node = nos_usuario[usuariox.Login];
                if (!setornode.Nodes.Contains(user_node))
                {
                    // The text is "Setor - Nome" when users sit directly under the unidade, or
                    // just the name under a setor level. Name is set to the login so Find and
                    // ContainsKey can locate it later.
                    user_node.Text = usuariox.Setor + " - " + usuariox.Nome;
                    if (configuracoes.OrdenarListaContatos == 1)
                        user_node.Text = usuariox.Nome;
                    Font f = new Font("Arial", 10, FontStyle.Regular);
                    user_node.NodeFont = f;
                    user_node.Name = usuariox.Login;
                    setornode.Nodes.Add(user_node);
                    user_node.ToolTipText = Textos.abrirconversacom + " " + usuariox.Nome;
                }
            }
            // A roster item in the "Favoritos" group also gets a clone under the Favoritos root.
            // The root is found among top-level nodes by Name, with the last match winning, and
            // created if absent. The clone is added only if no child with that login key exists
            // yet.
            if (usuariosRosterItem.ContainsKey(usuariox.Login) && usuariosRosterItem[usuariox.Login].GetGroups() != null)
            {
                foreach (agsXMPP.protocol.Base.Group grupo in usuariosRosterItem[usuariox.Login].GetGroups())
                {
                    if (grupo.Name == "Favoritos")
                    {
                        bool adicionarfavoritos = true;
                        foreach (TreeNode n in TreeView1.Nodes)
                        {
                            if (n.Name.Equals("Favoritos"))
                            {
                                adicionarfavoritos = false;
                                setornode = n;
                            }
                        }
                        if (adicionarfavoritos)
                        {
                            TreeView1.BeginUpdate();
                            no_favoritos = new TreeNode();
                            no_favoritos.Name = "Favoritos";
                            no_favoritos.Text = "- Favoritos -";
                            Font f = new Font("Arial", 10, FontStyle.Bold);
                            no_favoritos.NodeFont = f;
                            TreeView1.Nodes.Add(no_favoritos);
                            TreeView1.TopNode = no_favoritos;
                            no_favoritos.ImageIndex = 5;
                            no_favoritos.SelectedImageIndex = 5;
                            no_favoritos.ToolTipText = Textos.abrirfavoritos;
                            if (!nos_unidade.ContainsKey("Favoritos"))
                            {
                                nos_unidade.Add("Favoritos", no_favoritos);
                            }
                            setornode = no_favoritos;
                            TreeView1.EndUpdate();
                        }

                        user_node = nos_usuario[usuariox.Login];
                        if (!setornode.Nodes.ContainsKey(usuariox.Login))
                        {
                            TreeNode newnode = (TreeNode)user_node.Clone();
                            setornode.Nodes.Add(newnode);
                        }

                    }
                }
            }
            // After each insertion the Favoritos root is scrolled back to the top of the view.
            TreeNode[] favoritos = TreeView1.Nodes.Find("Favoritos", false);

            if (favoritos.Length > 0)
            {
                TreeView1.TopNode = favoritos[0];
            }



        }

        /*
         * Remove usuario do treeview
         */
        public void removerUsuario(string usuariojid)
        {

            // Removes the user from all four caches and every tree node named with this JID at any
            // depth, including favourite clones. It also closes the chat window keyed by that JID.
            // Absent keys are simply skipped.
            if (usuarios.ContainsKey(usuariojid))
            {
                usuarios.Remove(usuariojid);
            }
            if (nos_usuario.ContainsKey(usuariojid))
            {
                nos_usuario.Remove(usuariojid);
            }
            if (_usuariosJid.ContainsKey(usuariojid))
            {
                _usuariosJid.Remove(usuariojid);
            }
            if (usuariosJid.ContainsKey(usuariojid))
            {
                usuariosJid.Remove(usuariojid);
            }
            TreeNode[] n = TreeView1.Nodes.Find(usuariojid, true);
            foreach (TreeNode t in n)
            {
                t.Remove();
            }

            foreach (KeyValuePair<string, JanelaChat> keyValue in janelasChat)
            {
                if (keyValue.Key == usuariojid)
                {
                    keyValue.Value.Close();
                }
            }
        }

        /// <summary>
        /// Finds a user to highlight: a substring of Unidade, or an exact match on Setor or Nome.
        /// The last matching user in dictionary order wins. Example: "Vendas" matches setor
        /// "Vendas" exactly and also unidade "Vendas Sul" as a substring.
        /// </summary>
        private void buscaListaContatosTreeView(string busca)
        {
            string node_busca = null;
            foreach (KeyValuePair<string, Usuario> item in usuarios)
            {
                if (item.Value.Unidade != null && item.Value.Unidade.Contains(busca))
                {
                    node_busca = item.Value.Login;
                }
                if (item.Value.Setor != null && item.Value.Setor.Equals(busca))
                {
                    node_busca = item.Value.Login;
                }
                if (item.Value.Nome != null && item.Value.Nome.Equals(busca))
                {
                    node_busca = item.Value.Login;
                }
            }
            if (node_busca != null)
            {
                // Only the subtree of the first root node, Nodes[0], is searched. Each hit is
                // selected and collapsed and then expanded. With no match, the current selection
                // is collapsed instead.
                TreeNode[] lista = TreeView1.Nodes[0].Nodes.Find(node_busca, true);
                for (int i = 0; i < lista.Length; ++i)
                {
                    TreeView1.SelectedNode = lista[i];
                    TreeView1.SelectedNode.Collapse();
                    TreeView1.SelectedNode.Expand();
                }
            }
            else
            {
                if (TreeView1.SelectedNode != null) TreeView1.SelectedNode.Collapse();
            }
        }

    }
}
