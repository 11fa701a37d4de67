/*
 * Handles contact search, conversation windows and disconnection for the main contact window.
 * Search strips accents from the query and from each user's unit, sector and name, and lowercases
 * them. It fills listView1 with the matches and shows it in place of TreeView1, while buscaTimer
 * repeats the search every 10 seconds. Incoming messages, history entries and tree double-clicks
 * all go through the shared _janelasChat and _janelasMUC dictionaries; a key whose window was
 * disposed is removed and given a new window. desconectar and desconectarOnSuspend close every
 * live chat and conference window and clear the roster lookup tables before closing the XMPP
 * connection and its socket.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using agsXMPP;
using agsXMPP.protocol.iq.roster;
using agsXMPP.protocol.client;
using System.IO;
using agsXMPP.Xml.Dom;
using System.Globalization;
using System.Threading;
using System.Media;
using Microsoft.Win32;
using System.Diagnostics;
using System.Runtime;
using System.Timers;
using System.Net.NetworkInformation;
using System.Security.Permissions;
using agsXMPP.Xml;
using System.IO.Compression;

namespace XMPPClienteRallevia
{
	public partial class JanelaPrincipal : Form
	{
		
		/// <summary>
		/// Returns 0 for any roster item; the item argument is not read.
		/// </summary>
		public int verStatus(RosterItem item)
		{
			int verStatus = 0;
			
			return verStatus;
		}

        /// <summary>
        /// Tick handler for buscaTimer: it re-runs the search with the current text of
        /// textBoxBusca, so the result rows are rebuilt from current user data, including each
        /// user's Status icon.
        /// </summary>
        private void buscaTimerEventProcessor(Object myObject, EventArgs myEventArgs)
        {
            buscaListaContatos(textBoxBusca.Text);
        }

        /// <summary>
        /// Periodic connection check that passes connected or disconnected state to the open chat
        /// and conference windows. There are three cases. If the network is up and XMPP is
        /// connected, windows are marked connected. If the network is up but XMPP is not connected,
        /// nothing changes. If there is no network, windows are marked disconnected. Any exception
        /// raised while calling into a window is only written to the console.
        /// </summary>
        private void statusConexaoTimerEventProcessor(Object myObject, EventArgs myEventArgs)
        {
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                if (Conexao.XmppConnectionState == XmppConnectionState.Connected)
                {
                    try
                    {
                        foreach (KeyValuePair<string, JanelaChat> j in janelasChat)
                        {
                            if (j.Key != null && j.Value != null)
                            {
                                j.Value.setConectado(true);
                            }
                        }
                        foreach (KeyValuePair<string, JanelaMUC> jm in _janelasMUC)
                        {
                            if (jm.Key != null && jm.Value != null && !jm.Value.IsDisposed)
                            {
                                jm.Value.setConectado(true);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                    }
                }
            }
            else
            {
                try
                {
                    foreach (KeyValuePair<string, JanelaChat> j in janelasChat)
                    {
                        if (j.Key != null && j.Value != null && !j.Value.IsDisposed)
                        {

                            j.Value.setConectado(false);
                        }
                    }
                    foreach (KeyValuePair<string, JanelaMUC> jm in _janelasMUC)
                    {
                        if (jm.Key != null && jm.Value != null && !jm.Value.IsDisposed)
                        {
                            jm.Value.setConectado(false);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            }
        }

		
		//Lista de contatos (pesquisa)
		private void buscaListaContatos(string busca)
		{
			// buscaUsuarios fills listView1 and returns a login only when at least one user
			// matched; here the value serves only as a matched/not-matched flag.
			string buscaMelhorLogin = buscaUsuarios(busca);
			
			// 10000 ms, so while matches are shown the tick handler repeats the search every 10
			// seconds.
			buscaTimer.Interval = 10000;
			
            if (buscaMelhorLogin != null)
			{
                // The list replaces the tree only while there are results; Sort applies the
                // Ascending order that buscaUsuarios sets.
                buscaTimer.Start();
				TreeView1.Visible = false;
				listView1.Visible = true;
				listView1.Sort();
			}
			else
			{
				// No query or no match stops the timer and brings the contact tree back, so
				// emptying the text box ends the periodic refresh.
				buscaTimer.Stop();
				listView1.Visible = false;
				TreeView1.Visible = true;
			}
		}

        /// <summary>
        /// Removes diacritics. FormD splits a precomposed letter into its base letter plus
        /// combining marks, and every NonSpacingMark char is dropped. For example, "ç" becomes 'c'
        /// followed by a combining cedilla and only 'c' is kept, so "Conceição" returns
        /// "Conceicao". Case is left unchanged.
        /// </summary>
        private string RemoverAcentos(string texto)
        {
            string s = texto.Normalize(NormalizationForm.FormD);

            StringBuilder sb = new StringBuilder();
            for (int k = 0; k < s.Length; k++)
            {
                UnicodeCategory uc = CharUnicodeInfo.GetUnicodeCategory(s[k]);
                if (uc != UnicodeCategory.NonSpacingMark)
                {
                    sb.Append(s[k]);
                }
            }

            return sb.ToString();
        }


        /// <summary>
        /// Rebuilds listView1 with every user whose unit, sector or name contains the query,
        /// ignoring case and accents. It returns the Login of the last matching user in dictionary
        /// enumeration order, or null when the query is empty or nothing matched. Matching is by
        /// substring: query "adm" matches unit "Administração" because after lowercasing and accent
        /// removal the unit becomes "administracao".
        /// </summary>
        private string buscaUsuarios(string busca)
        {
            if (busca.Length > 0)
            {
                label_xbusca.Visible = true;
                // Here the query loses its accents but keeps its case. It is lowercased at each
                // Contains call. The fields are lowercased before their accents are removed, so
                // both sides end up lowercase and accent-free.
                busca = RemoverAcentos(busca);
                char[] buscachar = busca.ToLower().ToCharArray();
                Usuario melhorUsuario = null;


                // ListView.Clear removes the columns as well as the items, so the three headers
                // are added again on every search.
                listView1.View = View.Details;
                listView1.AllowColumnReorder = true;
                listView1.FullRowSelect = true;
                listView1.GridLines = false;
                listView1.Sorting = SortOrder.Ascending;

                listView1.Clear();
                // The trailing spaces widen the header text, and AutoResizeColumns with HeaderSize
                // sizes each column to that padded header rather than to the data.
                listView1.Columns.Add(Textos.Unidade + "                      ");
                listView1.Columns.Add(Textos.Setor + "              ");
                listView1.Columns.Add(Textos.Nome + "               ");
                listView1.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);


                foreach (KeyValuePair<string, Usuario> p in usuarios)
                {
                    Usuario u = p.Value;
                    // Reset for each user, so the one-row-per-user rule below applies to each user
                    // separately.
                    bool todosIguais = false;
                    string strUnidade = "";
                    string strSetor = "";
                    string strNome = "";
                    try
                    {
                        // A null field stays an empty string; the checks below also test the
                        // original property for null before using the lowered copy.
                        if (u != null)
                        {
                            if (u.Unidade != null)
                            {
                                strUnidade = RemoverAcentos(u.Unidade.ToLower());
                            }
                            if (u.Nome != null)
                            {
                                strNome = RemoverAcentos(u.Nome.ToLower());
                            }
                            if (u.Setor != null)
                            {
                                strSetor = RemoverAcentos(u.Setor.ToLower());
                            }
                        }
                    }
                    catch (Exception ex1)
                    {
                        Console.WriteLine(ex1.ToString());
                    }

                    if (u.Unidade != null && strUnidade.Contains(busca.ToLower()))
                    {
                        // Every row has the same layout whichever field matched. The text is the
                        // unit and the subitems are sector and name. Name holds the login and
                        // ImageIndex takes the user's Status.
                        ListViewItem item1 = new ListViewItem(u.Unidade);
                        item1.Selected = true;
                        item1.Name = u.Login;
                        item1.ImageIndex = u.Status;
                        ListViewItem.ListViewSubItem sub2 = new ListViewItem.ListViewSubItem(item1, u.Setor);
                        ListViewItem.ListViewSubItem sub3 = new ListViewItem.ListViewSubItem(item1, u.Nome);
                        item1.SubItems.Add(sub2);
                        item1.SubItems.Add(sub3);
                        listView1.Items.Add(item1);
                        todosIguais = true;
                        melhorUsuario = u;
                    }

                    if (u.Setor != null && !todosIguais && strSetor.Contains(busca.ToLower()))
                    {
                        ListViewItem item2 = new ListViewItem(u.Unidade);
                        item2.Selected = true;
                        item2.Name = u.Login;
                        item2.ImageIndex = u.Status;
                        ListViewItem.ListViewSubItem sub4 = new ListViewItem.ListViewSubItem(item2, u.Setor);
                        ListViewItem.ListViewSubItem sub5 = new ListViewItem.ListViewSubItem(item2, u.Nome);
                        item2.SubItems.Add(sub4);
                        item2.SubItems.Add(sub5);
                        listView1.Items.Add(item2);
                        todosIguais = true;
                        melhorUsuario = u;
                    }

                    if (u.Nome != null && !todosIguais && strNome.Contains(busca.ToLower()))
                    {
                        ListViewItem item3 = new ListViewItem(u.Unidade);
                        item3.Selected = true;
                        item3.Name = u.Login;
                        item3.ImageIndex = u.Status;
                        ListViewItem.ListViewSubItem sub6 = new ListViewItem.ListViewSubItem(item3, u.Setor);
                        ListViewItem.ListViewSubItem sub7 = new ListViewItem.ListViewSubItem(item3, u.Nome);
                        item3.SubItems.Add(sub6);
                        item3.SubItems.Add(sub7);
                        listView1.Items.Add(item3);
                        melhorUsuario = u;
                    }
                }
                // melhorUsuario is simply the last user added, not a ranked best match.
                if (melhorUsuario != null)
                {
                    return melhorUsuario.Login;
                }
            }
            else
            {
                // An empty query clears the results and hides the search label, and null is
                // returned, which makes buscaListaContatos restore the tree.
                listView1.Clear();
                label_xbusca.Visible = false;
            }
            return null;
        }

        /// <summary>
        /// Prefix-based search. For unit and sector, the query is compared with the field character
        /// by character over the shorter of the two lengths. The field is accepted only when every
        /// compared character agrees and the count reaches maior, the longest prefix accepted so
        /// far in this call. Names use a plain substring test. Returns the Login of the last user
        /// added, or null.
        /// </summary>
        private string buscaUsuariosOld(string busca)
        {
            if (busca.Length > 0)
            {

                busca = RemoverAcentos(busca);


                char[] buscachar = busca.ToLower().ToCharArray();
                // maior is shared by the unit and sector checks of all users and only grows. Once
                // a 5-character prefix is accepted, later users with a 3-character prefix are
                // skipped, while rows already added stay in the list.
                int maior = 0;
                int igual;
                int conta;
                int tam;
                Usuario melhorUsuario = null;
                bool todosIguais = true;

                listView1.View = View.Details;
                listView1.AllowColumnReorder = true;
                listView1.FullRowSelect = true;
                listView1.GridLines = false;
                listView1.Sorting = SortOrder.Ascending;

                listView1.Clear();
                listView1.Columns.Add(Textos.Unidade + "                      ");
                listView1.Columns.Add(Textos.Setor + "              ");
                listView1.Columns.Add(Textos.Nome + "               ");
                listView1.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);
                
                maior = 0;

                foreach (KeyValuePair<string, Usuario> p in usuarios)
                {
                    Usuario u = p.Value;

                    string unidade = "";
                    string nome = "";
                    string setor = "";
                    char[] charUnidade = new char[0];
                    char[] charSetor = new char[0];
                    try
                    {
                        if (u != null)
                        {
                            if (u.Unidade != null)
                            {
                                unidade = RemoverAcentos(u.Unidade.ToLower());
                            }
                            if (u.Nome != null)
                            {
                                nome = RemoverAcentos(u.Nome.ToLower());
                            }
                            if (u.Setor != null)
                            {
                                setor = RemoverAcentos(u.Setor.ToLower());
                            }
                            charUnidade = unidade.ToCharArray();
                            nome.ToCharArray();
                            charSetor = setor.ToCharArray();
                        }
                    }
                    catch (Exception ex1)
                    {
                        Console.WriteLine(ex1.ToString());
                    }


                    igual = 0;
                    todosIguais = true;
                    if (charUnidade.Length >= buscachar.Length)
                    {
                        tam = buscachar.Length;
                    }
                    else
                    {
                        tam = charUnidade.Length;
                    }

                    for (conta = 0; conta < tam; conta++)
                    {
                        if (buscachar[conta].Equals(charUnidade[conta]))
                        {
                            if (todosIguais)
                            {
                                igual++;
                            }
                        }
                        else
                        {
                            todosIguais = false;
                        }
                    }
                    if (todosIguais && igual >= maior && igual != 0)
                    {
                        ListViewItem item1 = new ListViewItem(u.Unidade);
                        item1.Selected = true;
                        item1.Name = u.Login;
                        item1.UseItemStyleForSubItems = true;

                        ListViewItem.ListViewSubItem sub2 = new ListViewItem.ListViewSubItem(item1, u.Setor);
                        ListViewItem.ListViewSubItem sub3 = new ListViewItem.ListViewSubItem(item1, u.Nome);

                        item1.ImageIndex = u.Status;

                        item1.SubItems.Add(sub2);
                        item1.SubItems.Add(sub3);
                        listView1.Items.Add(item1);
                        melhorUsuario = u;
                        maior = igual;
                    }


                    // The sector check reuses the same counters and maior, so one user can be
                    // added once for the unit and again for the sector.
                    igual = 0;
                    todosIguais = true;
                    if (charSetor.Length >= buscachar.Length)
                    {
                        tam = buscachar.Length;
                    }
                    else
                    {
                        tam = charSetor.Length;
                    }

                    for (conta = 0; conta < tam; conta++)
                    {
                        if (buscachar[conta].Equals(charSetor[conta]))
                        {
                            if (todosIguais)
                            {
                                igual++;
                            }
                        }
                        else
                        {
                            todosIguais = false;
                        }
                    }
                    if (todosIguais && igual >= maior && igual != 0)
                    {
                        ListViewItem item1 = new ListViewItem(u.Unidade);
                        item1.Selected = true;
                        item1.Name = u.Login;
                        item1.UseItemStyleForSubItems = true;

                        ListViewItem.ListViewSubItem sub2 = new ListViewItem.ListViewSubItem(item1, u.Setor);
                        ListViewItem.ListViewSubItem sub3 = new ListViewItem.ListViewSubItem(item1, u.Nome);

                        item1.ImageIndex = u.Status;

                        item1.SubItems.Add(sub2);
                        item1.SubItems.Add(sub3);
                        listView1.Items.Add(item1);
                        melhorUsuario = u;
                        maior = igual;
                    }


                    // The name is lowercased but keeps its accents, while the query has already
                    // had its accents removed. A user matching here gets another row, whatever the
                    // earlier checks did.
                    if (u.Nome != null)
                    {
                        string nomeMinusculo = u.Nome.ToLower();
                        if (nomeMinusculo.Contains(busca.ToLower()))
                        {
                            ListViewItem item1 = new ListViewItem(u.Unidade);
                            item1.Selected = true;
                            item1.Name = u.Login;
                            item1.ImageIndex = u.Status;
                            ListViewItem.ListViewSubItem sub2 = new ListViewItem.ListViewSubItem(item1, u.Setor);
                            ListViewItem.ListViewSubItem sub3 = new ListViewItem.ListViewSubItem(item1, u.Nome);
                            item1.SubItems.Add(sub2);
                            item1.SubItems.Add(sub3);
                            listView1.Items.Add(item1);
                            melhorUsuario = u;
                        }
                    }
                }
                if (melhorUsuario != null)
                {
                    return melhorUsuario.Login;
                }
            }
            else
            {
                // With an empty query only the list is cleared; label_xbusca is not changed here.
                listView1.Clear();
            }
            return null;
        }

		/// <summary>
		/// Returns the _janelasChat dictionary itself, so Clear or Add through this property
		/// changes the same collection the rest of the class uses.
		/// </summary>
		public Dictionary<String,JanelaChat> janelasChat
		{
			get { return _janelasChat; }
		}

		/// <summary>
		/// Opens or restores the conversation for a double-clicked tree node, using node.Name as
		/// the key. The private-chat part and the conference part run one after the other, so a
		/// name found in both the chat lookups and _janelasMUC acts on both. Every exception is
		/// caught and written to the console.
		/// </summary>
		void TreeView1_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
		{
			TreeView selectedTree = (TreeView)sender;
			TreeNode node = selectedTree.SelectedNode;
			
			try
			{
				if (node != null)
				{
                    // Level 0 nodes are ignored; only levels 1 and 2 lead to a window.
                    if (node.Level == 1 || node.Level == 2)
                    {
                        //mensagem para o contato
                        if (node.Name != Conexao.MyJID.Bare)
                        {
                            // When there is no entry yet, a window needs both the Jid from
                            // _usuariosJid and the Usuario from usuarios. With only the Jid, the
                            // user is told the contact list is still arriving; with neither,
                            // nothing happens.
                            if (janelasChat.ContainsKey(node.Name) == false)
                            {
                                if (_usuariosJid.ContainsKey(node.Name))
                                {
                                    if (usuarios.ContainsKey(node.Name))
                                    {
                                        // The node's ImageIndex is passed as the window's initial
                                        // status icon.
                                        JanelaChat janela = new JanelaChat(_usuariosJid[node.Name], Conexao, node.ImageIndex, _usuario, usuarios[node.Name], configuracoes.Tema, contatosDB, assinante);
                                        _janelasChat.Add(node.Name, janela);
                                        if (configuracoes.iniciarMaximizado)
                                        {
                                            janela.WindowState = FormWindowState.Maximized;
                                        }
                                        janela.Visible = true;
                                    }
                                    else
                                    {
                                        MessageBox.Show(Textos.aguarderecebendolistadecontatos);
                                    }

                                }

                            }
                            else if (_usuariosJid.ContainsKey(node.Name))
                            {
                                // An entry whose window was closed is replaced by a new window
                                // under the same key. If the user details are gone, the wait
                                // message is shown and the stale entry is kept.
                                if (_janelasChat[node.Name].IsDisposed == true && !usuarios.ContainsKey(node.Name))
                                {
                                    MessageBox.Show(Textos.aguarderecebendolistadecontatos);
                                }
                                else if (_janelasChat[node.Name].IsDisposed == true)
                                {
                                    _janelasChat.Remove(node.Name);

                                    JanelaChat janela = new JanelaChat(usuariosJid[node.Name], Conexao, node.ImageIndex, _usuario, usuarios[node.Name], configuracoes.Tema, contatosDB, assinante);
                                    _janelasChat.Add(node.Name, janela);
                                    if (configuracoes.iniciarMaximizado)
                                    {
                                        janela.WindowState = FormWindowState.Maximized;
                                    }
                                    janela.Visible = true;
                                }
                                else
                                {

                                    // A live window is minimized, shown and then set back to
                                    // Maximized or Normal, which brings it up again; a window that
                                    // was minimized ends up Normal.
                                    JanelaChat janelaAnterior = _janelasChat[node.Name];

                                    FormWindowState estadoAnterior = janelaAnterior.WindowState;
                                    janelaAnterior.WindowState = FormWindowState.Minimized;
                                    janelaAnterior.Visible = true;
                                    if (estadoAnterior == FormWindowState.Maximized)
                                    {
                                        janelaAnterior.WindowState = FormWindowState.Maximized;
                                    }
                                    else
                                    {
                                        janelaAnterior.WindowState = FormWindowState.Normal;
                                    }
                                }
                            }
                        }
                        //conferência
                        if (_janelasMUC.ContainsKey(node.Name))
                        {
                            JanelaMUC janelaAnterior = _janelasMUC[node.Name];
                            //conferência já foi fechada
                            if (janelaAnterior.IsDisposed == true)
                            {
                                // The key already exists, so the new window is stored with the
                                // indexer; Add would throw ArgumentException on a duplicate key.
                                _janelasMUC[node.Name] = null;
                                janelaAnterior = null;
                                JanelaMUC janela = new JanelaMUC(Conexao, jid, node.Name, usuarios, node.Text, _usuario);
                                // Each new conference window gets the jm_ConferenceRemoved
                                // handler, both here and on first open below.
                                janela.ConferenceRemoved += new EventHandler<ConferenceRemovedEventArgs>(jm_ConferenceRemoved);
                                janela.Visible = true;
                                _janelasMUC[node.Name] = janela;
                            }
                            else
                            {
                                // The same minimize-then-restore sequence as for chat windows.
                                FormWindowState estadoAnterior = janelaAnterior.WindowState;
                                janelaAnterior.WindowState = FormWindowState.Minimized;
                                janelaAnterior.Show();
                                if (estadoAnterior == FormWindowState.Maximized)
                                {
                                    janelaAnterior.WindowState = FormWindowState.Maximized;
                                }
                                else
                                {
                                    janelaAnterior.WindowState = FormWindowState.Normal;
                                }
                            }
                        }
                        else if (nos_conferencias.ContainsKey(node.Name))
                        {

                            // A conference listed in nos_conferencias that has never been opened
                            // gets its first window here.
                            JanelaMUC janela = new JanelaMUC(Conexao, jid, node.Name, usuarios, node.Text, _usuario);
                            janela.ConferenceRemoved += new EventHandler<ConferenceRemovedEventArgs>(jm_ConferenceRemoved);
                            janela.Visible = true;
                            _janelasMUC.Add(node.Name, janela);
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
        /// Passes this form's window handle, with false as the second argument, to the handle-based
        /// FlashWindow overload.
        /// </summary>
        private void FlashWindow(Form janelaChat)
        {
            FlashWindow(janelaChat.Handle, false);
        }

        private void notifyIcon1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
        }

        private void abrirPastaDeArquivosRecebidosToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The folder is a fixed subfolder of the user's Personal (Documents) path.
            string local = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            string dir = local + "\\ChatSeguro Downloads";
            try
            {

                // An existing folder is opened by starting a process whose FileName is the folder
                // path. A missing folder is only created, so the first click creates it and a
                // later click opens it.
                if (System.IO.Directory.Exists(dir))
                {
                    Process process = new Process();
                    process.StartInfo.FileName = dir;
                    
                    process.Start();
                    process.Dispose();
                }
                else
                {
                    System.IO.Directory.CreateDirectory(dir);
                }
            }
            catch (Exception ex)
            {
                // A failure to create or open the folder is shown to the user with the exception
                // message and also logged.
                MessageBox.Show(Textos.naofoipossivelabrirdiretorio + ": " + ex.Message);
                Console.WriteLine(ex.ToString());
            }
        }

        private void SairToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Asks for confirmation; _sair is set to true before Close, so it already holds when
            // the form starts closing.
            DialogResult result = MessageBox.Show(Textos.desejafechar,
            Textos.tituloconfirmar,
            MessageBoxButtons.YesNo,
            MessageBoxIcon.Question);
            if (result == DialogResult.Yes)
            {
                _sair = true;
                this.Close();
            }
        }

        private void MenuStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
        }

        private void AjudaToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

		
		/// <summary>
		/// Routes a received message to the chat window keyed by nome, creating, recreating or
		/// reusing that window. Messages with a null To or From are dropped. Three cases follow: no
		/// entry, an entry whose window is disposed, and a live window. Only the first two open new
		/// windows, and only the last checks the message type.
		/// </summary>
		private void abrirJanelaChat(string nome, agsXMPP.protocol.client.Message msg)
		{
			if (msg.To != null && msg.From != null)
			{

				// When the sender key is this account's own login and the message is addressed to
				// someone else, the conversation is filed under the recipient's bare JID.
				if (nome == _usuario.Login && nome != msg.To.Bare)
				{
					nome = msg.To.Bare;
				}

				if(nome != null)
				{
					
					if (janelasChat.ContainsKey(nome) == false)
					{
						// For a known contact with no window, a window is opened only for a
						// message that has a body; a message without a body creates nothing.
						if (_usuariosJid.ContainsKey(nome) && usuarios.ContainsKey(nome))
						{
							if (msg.Body != null)
							{
								bool atencao = false;
								// An attention request is any child element in the
								// urn:xmpp:attention:0 namespace.
								if (msg.HasChildElements)
								{
									NodeList childs = msg.ChildNodes;
									foreach (Node child in childs)
									{
										if (child.Namespace == "urn:xmpp:attention:0")
										{
											atencao = true;
										}
									}
								}

								// The window opens minimized and flashing, so it signals the
								// message without taking focus unless an attention request asks
								// for more.
								JanelaChat janela = new JanelaChat(_usuariosJid[nome], Conexao, usuarios[nome].Status, _usuario, usuarios[nome], configuracoes.Tema, contatosDB, assinante);
								_janelasChat.Add(nome, janela);
								janela.WindowState = FormWindowState.Minimized;
								janela.Visible = true;
								janela.NovaMensagem(msg);
								janela.Flash();
							    if (atencao && !configuracoes.ignorarAtencao)
                                {
                                   // The main window is cycled through Minimized and back. A
                                   // minimized main window becomes Normal; a Maximized or Normal
                                   // one passes through Minimized and returns to its state. Then
                                   // the chat window is activated and shaken.
                                   if (this.WindowState == FormWindowState.Minimized) {
                                        this.WindowState = FormWindowState.Normal;
                                    }
                                    else if (this.WindowState == FormWindowState.Maximized) {
                                        this.WindowState = FormWindowState.Minimized;
                                        this.WindowState = FormWindowState.Maximized;
                                    }
                                    else {
                                        this.WindowState = FormWindowState.Minimized;
                                        this.WindowState = FormWindowState.Normal;
                                    }

                                    _janelasChat[nome].Activate();
                                    Shake(_janelasChat[nome]);
                                }
							}
						}
                        else if (_usuariosJid.ContainsKey(nome) && nome != Conexao.MyJID.Bare)
                        {
                            // jid desconhecido
                            Usuario usuariodesconhecido = new Usuario();
                            // A JID found in _usuariosJid but not in usuarios gets a blank Usuario
                            // and status 1. This path opens the window without checking the
                            // message body and never shakes it.
                            JanelaChat janela = new JanelaChat(_usuariosJid[nome], Conexao, 1, _usuario, usuariodesconhecido, configuracoes.Tema, contatosDB, assinante);
                            _janelasChat.Add(nome, janela);
                            janela.WindowState = FormWindowState.Minimized;
                            janela.Visible = true;
                            janela.NovaMensagem(msg);
                        }

					}
					else if (_janelasChat[nome].IsDisposed == true)
					{
						// For a disposed window, a message without a body does nothing. Otherwise
						// the stale entry is removed and a fresh window receives the message.
						// Attention here shakes the window but does not cycle the main window.
						if (msg.Body != null)
						{
							
							bool atencao = false;
							if(msg.HasChildElements)
							{
								NodeList childs = msg.ChildNodes;
								foreach(Node child in childs)
								{
									if(child.Namespace == "urn:xmpp:attention:0")
									{
										atencao = true;
									}
								}
							}
							
							if (_usuariosJid.ContainsKey(nome) && usuarios.ContainsKey(nome))
							{
								_janelasChat.Remove(nome);
								

								JanelaChat janela = new JanelaChat(usuariosJid[nome], Conexao, usuarios[nome].Status, _usuario, usuarios[nome], configuracoes.Tema, contatosDB, assinante);
								_janelasChat.Add(nome, janela);
								janela.WindowState = FormWindowState.Minimized;
								janela.Visible = true;
								janela.NovaMensagem(msg);
								
								if(atencao)
								{
									Shake(_janelasChat[nome]);
								}
							}
							else
							{
								_janelasChat.Remove(nome);
								// The placeholder user carries only the login, taken from nome.
								Usuario usuariodesconhecido = new Usuario();
								usuariodesconhecido.Login = nome;
								
								JanelaChat janela = new JanelaChat(usuariosJid[nome], Conexao, 1, _usuario, usuariodesconhecido, configuracoes.Tema, contatosDB, assinante);
								_janelasChat.Add(nome, janela);
								janela.WindowState = FormWindowState.Minimized;
								janela.Visible = true;
								janela.NovaMensagem(msg);
								
								if(atencao)
								{
									Shake(_janelasChat[nome]);
								}
							}
						}
					}
					else if (msg.Type == MessageType.chat || msg.Type == MessageType.normal)
					{
						bool atencao = false;
						if(msg.HasChildElements)
						{
							NodeList childs = msg.ChildNodes;
							foreach(Node child in childs)
							{
								if(child.Namespace == "urn:xmpp:attention:0")
								{
									atencao = true;
								}
							}
						}
						_janelasChat[nome].NovaMensagem(msg);
						if (atencao)
						{
							Shake(_janelasChat[nome]);
						}
					}
				}
			}
		}

        /// <summary>
        /// Shakes a form for an attention request. If configuracoes.ignorarAtencao is set, it does
        /// nothing at all, sound included. A minimized form is first set to Normal so the movement
        /// can be seen.
        /// </summary>
        private void Shake(Form form)
        {
            if (!configuracoes.ignorarAtencao) {
                if (form.WindowState == FormWindowState.Minimized) {
                    form.WindowState = FormWindowState.Normal;
                }

                // Store the current position of the window
                System.Drawing.Point p = form.Location;

                // Blocks the calling thread: one 20 ms sleep here plus twenty more in the loop,
                // about 420 ms in all.
                System.Threading.Thread.Sleep(20);

                // Bring to foreground
                form.Focus();
                form.Visible = true;
                form.Activate();
                form.BringToFront();

                // Seed our RNG with a constant to make the shake pattern
                // consistent across shakings
                Random ran = new Random(1337);

                // Shake the form by repositioning it many times in a small
                // area
                for (int n = 0; n < 20; n++) {
                    // Random.Next(-10, 10) excludes its upper bound, so each offset is between -10
                    // and 9 pixels from the stored position.
                    form.Location = new System.Drawing.Point(p.X + ran.Next(-10, 10),
                        p.Y + ran.Next(-10, 10));

                    System.Threading.Thread.Sleep(20);
                }
                // Back to home
                form.Location = p;
                // The attention sound plays after the form is back at its original position.
                Sons s = new Sons();
                s.Attention();
            }
        }

		
		/// <summary>
		/// History counterpart of abrirJanelaChat: the message goes to NovaMensagemHistorico, with
		/// no flash, shake or attention check. Only JIDs present in both _usuariosJid and usuarios
		/// get a window; messages for other JIDs are skipped.
		/// </summary>
		private void abrirJanelaChatHistorico(string nome, agsXMPP.protocol.client.Message msg)
		{
			
			if (nome == _usuario.Login && nome != msg.To.Bare)
			{
				nome = msg.To.Bare;
			}
			
			if(nome != null)
			{
				if (janelasChat.ContainsKey(nome) == false)
				{
					if (_usuariosJid.ContainsKey(nome) && usuarios.ContainsKey(nome))
					{
						JanelaChat janela = new JanelaChat(_usuariosJid[nome], Conexao, usuarios[nome].Status, _usuario, usuarios[nome], configuracoes.Tema, contatosDB, assinante);

						_janelasChat.Add(nome, janela);
						janela.WindowState = FormWindowState.Minimized;
						janela.Visible = true;
						janela.NovaMensagemHistorico(msg);
					}
				}
				else if (_janelasChat[nome].IsDisposed == true)
				{
					
					if (_usuariosJid.ContainsKey(nome) && usuarios.ContainsKey(nome))
					{
						_janelasChat.Remove(nome);
						JanelaChat janela = new JanelaChat(usuariosJid[nome], Conexao, usuarios[nome].Status, _usuario, usuarios[nome], configuracoes.Tema, contatosDB, assinante);
						_janelasChat.Add(nome, janela);
												janela.WindowState = FormWindowState.Minimized;
						janela.Visible = true;
						janela.NovaMensagemHistorico(msg);
					}
				}
				else if (msg.Type == MessageType.chat || msg.Type == MessageType.normal)
				{
						// A live window receives only chat and normal history messages.
						_janelasChat[nome].NovaMensagemHistorico(msg);
				}

			}
		}
		
		/// <summary>
		/// Opens a chat window for jid without delivering any message. Nothing happens for null,
		/// for the own login, or when a live window already exists. A disposed window is replaced
		/// only if the user is still known, and only that replacement window flashes.
		/// </summary>
		private void abrirJanelaChatNaoArquivada(string jid)
		{
			if (jid != null && jid != _usuario.Login)
			{
				if (janelasChat.ContainsKey(jid) == false)
				{
					if (_usuariosJid.ContainsKey(jid) && usuarios.ContainsKey(jid))
					{
						JanelaChat janela = new JanelaChat(_usuariosJid[jid], Conexao, usuarios[jid].Status, _usuario, usuarios[jid], configuracoes.Tema, contatosDB, assinante);
						_janelasChat.Add(jid, janela);
						if(configuracoes.iniciarMaximizado)
						{
							janela.WindowState = FormWindowState.Maximized;
						}
						janela.Visible = true;
					}
				}
				else if (_janelasChat[jid].IsDisposed == true && usuariosJid.ContainsKey(jid) && usuarios.ContainsKey(jid))
				{
					_janelasChat.Remove(jid);

					JanelaChat janela = new JanelaChat(usuariosJid[jid], Conexao, usuarios[jid].Status, _usuario, usuarios[jid], configuracoes.Tema, contatosDB, assinante);
					_janelasChat.Add(jid, janela);
					if(configuracoes.iniciarMaximizado)
						{
							janela.WindowState = FormWindowState.Maximized;
						}
					janela.Visible = true;
					janela.Flash();
				}
			}
		}
				
		/// <summary>
		/// Getter and setter both use _usuariosJid directly, so this property and the field always
		/// refer to the same dictionary, and the setter replaces the one every lookup in this class
		/// uses.
		/// </summary>
		public Dictionary<String, Jid> usuariosJid
		{
			get { return _usuariosJid; }
			set { _usuariosJid = value; }
		}

        /// <summary>
        /// Every case assigns the same fundo resource, so the panel background does not depend on
        /// the theme value.
        /// </summary>
        private void aplicarTema(Temas tema)
		{
            switch (tema) {
                case Temas.Tradicional:
                    panel1.BackgroundImage = XMPPClienteRallevia.Properties.Resources.fundo;
                    break;
                case Temas.Estrelas2:
                    panel1.BackgroundImage = XMPPClienteRallevia.Properties.Resources.fundo;
                    break;
                case Temas.Azul:
                case Temas.Preto:
                default:
                    panel1.BackgroundImage = XMPPClienteRallevia.Properties.Resources.fundo;
                    break;
            }
		}

        /// <summary>
        /// This handler selects Estrelas2. Each theme handler saves the choice with SaveToFile
        /// before applying it, so the setting is already stored when aplicarTema runs.
        /// </summary>
        private void pretoEBrancoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            configuracoes.Tema = Temas.Estrelas2;
            configuracoes.SaveToFile();
            this.aplicarTema(Temas.Estrelas2);
        }

        private void azulToolStripMenuItem_Click(object sender, EventArgs e)
        {
            configuracoes.Tema = Temas.Azul;
            configuracoes.SaveToFile();
            this.aplicarTema(Temas.Azul);
        }
        
        private void outroToolStripMenuItem_Click(object sender, EventArgs e)
        {
            configuracoes.Tema = Temas.Preto;
            configuracoes.SaveToFile();
            this.aplicarTema(Temas.Preto);
        }
		
		
        private void gerenciarUsuariosGruposToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The administration window is given the same usuariosJid dictionary instance this
            // form uses.
            JanelaAdministracao janelaAdministracao = new JanelaAdministracao(_usuarioJid, Conexao, usuariosJid);
            janelaAdministracao.Visible = true;
        }

        private void desconectarToolStripMenuItem_Click(object sender, EventArgs e)
        {
            desconectar();
        }
		
		/// <summary>
		/// Disconnects without a prompt, for use on suspend. Unlike desconectar, it leaves
		/// ConexaoTimer running, sets suspendComputer on each conference window before closing it,
		/// and does not touch no_conferencias.
		/// </summary>
		private void desconectarOnSuspend()
		{
			// Progress counters return to zero and the flags are set before any collection is
			// cleared.
			progressBar1.Value = 0;
            QuantidadeRosterItem = 0;
            QuantidadeRosterItemProgressbar = 0;
            _desconectar = true;
			exibirMensagensArmazenadas = true;
			OciosoTimer.Stop();
			TreeView1.Nodes.Clear();
			_usuariosJid.Clear();
			usuarios.Clear();
			nos_usuario.Clear();
			nos_unidade.Clear();
			// usuariosJid returns _usuariosJid, so this second Clear hits the dictionary already
			// emptied above.
			usuariosJid.Clear();
			usuariosRosterItem.Clear();
			nos_conferencias.Clear();
			conferencias.Clear();
      
        	try
			{
				// Windows are closed while the dictionaries are enumerated, and the dictionaries
				// are cleared only after the loops, since changing a Dictionary during foreach
				// throws InvalidOperationException.
				foreach (KeyValuePair<string, JanelaChat> j in janelasChat)
				{
					if (j.Key != null && j.Value != null && !j.Value.IsDisposed)
					{
						j.Value.Close();
					}
				}
				foreach (KeyValuePair<string, JanelaMUC> jm in _janelasMUC)
				{
					if (jm.Key != null && jm.Value != null && !jm.Value.IsDisposed)
					{
						jm.Value.suspendComputer = true;
						jm.Value.Close();
					}
				}
			}
			catch (Exception ex)
			{

				// A failure while closing windows is shown and logged, and the remaining teardown
				// steps still run.
				MessageBox.Show(ex.Message);
				Console.WriteLine(ex.ToString());
			}
        	nos_conferencias.Clear();
			conferencias.Clear();
			janelasChat.Clear();
			_janelasMUC.Clear();
        	// The XMPP stream is closed before the socket is dropped.
        	Conexao.Close();
        	Conexao.SocketDisconnect();
		}

        /// <summary>
        /// Disconnect after user confirmation. On Yes it stops both timers, clears the roster
        /// lookups and closes every live chat and conference window. It then empties the conference
        /// tables, sets no_conferencias to null, and closes the connection and socket. On No
        /// nothing changes.
        /// </summary>
        private void desconectar()
        {
            DialogResult dialogResult = MessageBox.Show(Textos.todasasjanelasseraofechadas,
            Textos.tituloconfirmar,
            MessageBoxButtons.YesNo, 
            MessageBoxIcon.Question);
            
            if (dialogResult == DialogResult.Yes)
            {
            	progressBar1.Value = 0;
                QuantidadeRosterItem = 0;
                QuantidadeRosterItemProgressbar = 0;
                _desconectar = true;
            	exibirMensagensArmazenadas = true;
            	OciosoTimer.Stop();
            	ConexaoTimer.Stop();
            	TreeView1.Nodes.Clear();
            	_usuariosJid.Clear();
            	usuarios.Clear();
            	nos_usuario.Clear();
            	nos_unidade.Clear();
            	usuariosJid.Clear();
            	usuariosRosterItem.Clear();
				try
				{
					foreach (KeyValuePair<string, JanelaChat> j in janelasChat)
					{
						if (j.Key != null && j.Value != null && !j.Value.IsDisposed)
						{
							j.Value.Close();
						}
					}
					foreach (KeyValuePair<string, JanelaMUC> jm in _janelasMUC)
					{
						if (jm.Key != null && jm.Value != null && !jm.Value.IsDisposed)
						{
							
							// janelaFixa is cleared before Close, so each conference window closes
							// with that flag false.
							jm.Value.janelaFixa = false;
							jm.Value.Close();
						}
					}
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message);
					Console.WriteLine(ex.ToString());
				}
            	nos_conferencias.Clear();
			conferencias.Clear();
            	// Set to null here, where desconectarOnSuspend leaves it as it was.
            	no_conferencias = null;
            	janelasChat.Clear();
            	_janelasMUC.Clear();
            	Conexao.Close();
            	Conexao.SocketDisconnect();

            }
			
		}

        /// <summary>
        /// Stops a connection attempt: the socket is dropped first, ConexaoTimer stops, the lookup
        /// tables are cleared and the view returns to panel1. Open chat windows are left as they
        /// are and Conexao.Close is not called. Exceptions are only logged.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            try
            {
                Conexao.SocketDisconnect();
                ConexaoTimer.Stop();
                _desconectar = true;
				TreeView1.Nodes.Clear();
				_usuariosJid.Clear();
				usuarios.Clear();

				nos_usuario.Clear();
				nos_unidade.Clear();


				usuariosJid.Clear();
				usuariosRosterItem.Clear();
				
				conferencias.Clear();
				nos_conferencias.Clear();
				
                panel3.Visible = false;
                panelConectando.Visible = false;
                panel1.Visible = true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }
				
		/// <summary>
		/// The same save-then-apply pattern as the other theme handlers, with Tradicional.
		/// </summary>
		private void tradicionalToolStripMenuItem_Click(object sender, EventArgs e)
		{
            configuracoes.Tema = Temas.Tradicional;
            configuracoes.SaveToFile();
            aplicarTema(Temas.Tradicional);
		}
		
		private void teToolStripMenuItem_Click(object sender, EventArgs e)
		{
			
		}
	}
}
