/*
 * Event handlers for the main chat window: its menus, tray icon, presence picker, contact list and
 * conference tree, sharing state with the rest of the partial class. Presence items set
 * Conexao.Show, broadcast it with SendMyPresence, record the choice in StatusAntigo and redraw the
 * status picture. A right-click on TreeView1 or listView1 enables or disables the favourite items
 * in contextMenuStrip2 and shows it. The menu handlers then read the current selection, with a
 * selected list-view item taking precedence over the tree node. Chat windows are kept per bare JID
 * and reused, conference nodes are cached in nos_conferencias by bare JID, and FormClosing only
 * lets the window close after _sair is set.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;

using agsXMPP.Xml.Dom;
using agsXMPP.protocol.client;
using agsXMPP.protocol.iq.vcard;
using agsXMPP.protocol;
using agsXMPP.protocol.iq.roster;
using agsXMPP.protocol.iq.disco;
using agsXMPP.protocol.extensions.bookmarks;

using XMPPClienteRallevia.AcessoRemoto;

using System.Net;

namespace XMPPClienteRallevia
{
    using agsXMPP.protocol.client;

    public partial class JanelaPrincipal : System.Windows.Forms.Form
    {
        /// <summary>
        /// Opens the send-to-all window, passing the connection and both contact dictionaries; it
        /// is shown non-modally, so the main window stays usable meanwhile.
        /// </summary>
        private void enviarMensagemParaTodosToolStripMenuItem_Click(object sender, EventArgs e)
        {
            JanelaEnviarMensagemRapida enviarmensagemrapida = new JanelaEnviarMensagemRapida(this.Conexao, this._usuariosJid, this.usuarios);
            enviarmensagemrapida.Visible = true;
        }
        
        /// <summary>
        /// Switches the menu items that only make sense while connected, all to the same value. The
        /// send-to-all item is touched only when the user has MensagemGlobal; otherwise it keeps
        /// whatever state it already had, for example staying disabled when habilitado is true.
        /// </summary>
        private void menuConectadoEnabled(bool habilitado)
        {
            if (_usuario.MensagemGlobal)
                this.enviarMensagemParaTodosToolStripMenuItem.Enabled = habilitado; 
            this.exibirHistóricoDeMensagensToolStripMenuItem.Enabled = habilitado; 
            this.desconectarToolStripMenuItem.Enabled = habilitado; 
            this.MudarEstadoToolStripMenuItem.Enabled = habilitado;
            this.convocarUmaReuniãoToolStripMenuItem.Enabled = habilitado;
            this.reportarErroSugestãoToolStripMenuItem.Enabled = habilitado;
            this.MudarEstadoToolStripMenuItem.Enabled = habilitado;
            
            this.UsuárioESenhaToolStripMenuItem.Enabled = habilitado;
            this.minhasInformaçõesToolStripMenuItem.Enabled = habilitado;  

        }

        
        /// <summary>
        /// Hands the support address to Process.Start so the system's default handler opens it;
        /// nothing waits for or tracks the started process.
        /// </summary>
        private void reportarErroSugestãoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.suporte.example");
        }

        /// <summary>
        /// Shows the About window non-modally; a new instance is created on every click.
        /// </summary>
        private void sobreToolStripMenuItem_Click(object sender, EventArgs e)
        {
            JanelaSobre frm_sobre = new JanelaSobre();
            frm_sobre.Visible = true;
        }

        /// <summary>
        /// On minimize, either keeps the window in the taskbar and hides the tray icon
        /// (mostrarBarraTarefas) or hides the window so that only the tray icon remains. The icon
        /// is turned on and the balloon tip shown only on the first hide, guarded by
        /// notifyIconPrimeiraVez; later hides rely on the icon still being visible from that first
        /// time.
        /// </summary>
        private void JanelaPrincipalResize(object sender, System.EventArgs e)
        {
            if (FormWindowState.Minimized == this.WindowState)
            {
                if (configuracoes.mostrarBarraTarefas)
                { 
                    notifyIcon1.Visible = false;
                    return;
                }
                
                this.Hide();

                if (!notifyIconPrimeiraVez)
                {
                    notifyIcon1.Visible = true;
                    notifyIcon1.ShowBalloonTip(500);
                    notifyIconPrimeiraVez = true;
                }
            }
        }

        /// <summary>
        /// Restores from the tray: Show undoes the Hide done on minimize, then WindowState leaves
        /// the minimized state and Focus brings input back to the window.
        /// </summary>
        private void notifyIcon1_MouseDoubleClick_1(object sender, MouseEventArgs e)
        {
            this.Show();
            this.WindowState = FormWindowState.Normal;
            this.Focus();
        }

        /// <summary>
        /// Same restore steps as the tray double-click, for the tray menu entry.
        /// </summary>
        private void toolStripMenuItem1_Click(object sender, EventArgs e)
        {
            this.Show();
            this.WindowState = FormWindowState.Normal;
            this.Focus();
        }

        /// <summary>
        /// Sets presence to available: ShowType.NONE sends presence with no show element. The stock
        /// icon is set first as a fallback and is replaced by the generated avatar only when Avatar
        /// returns a bitmap. StatusAntigo records the chosen state for the rest of the class.
        /// </summary>
        private void onlineToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            this.Conexao.Show = ShowType.NONE;
            this.Conexao.SendMyPresence();
            this.pictureBox4.Image = global::XMPPClienteRallevia.Properties.Resources.icone_disponivel;
            this.StatusAntigo = agsXMPP.protocol.client.ShowType.NONE;
            Bitmap fotoidentificar = new Avatar(_usuario.Nome, XMPPClienteRallevia.Avatar.Status.online).avatar;
            if (fotoidentificar != null)
            {
                this.pictureBox4.Image = new Avatar(_usuario.Nome, XMPPClienteRallevia.Avatar.Status.online).avatar;
            }
        }

        /// <summary>
        /// Busy presence (dnd), with the same steps as the available handler: send presence, record
        /// StatusAntigo, fallback icon, then the avatar if one is produced.
        /// </summary>
        private void ocupadoToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            this.Conexao.Show = ShowType.dnd;
            this.Conexao.SendMyPresence();
            this.pictureBox4.Image = global::XMPPClienteRallevia.Properties.Resources.icone_ocupado;
            this.StatusAntigo = agsXMPP.protocol.client.ShowType.dnd;
            Bitmap fotoidentificar = new Avatar(_usuario.Nome, XMPPClienteRallevia.Avatar.Status.dnd).avatar;
            if (fotoidentificar != null)
            {
                this.pictureBox4.Image = new Avatar(_usuario.Nome, XMPPClienteRallevia.Avatar.Status.dnd).avatar;
            }
        }

        /// <summary>
        /// Away presence. The avatar already built is reused for the picture instead of being built
        /// a second time.
        /// </summary>
        private void ausenteToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            this.Conexao.Show = ShowType.away;
            this.Conexao.SendMyPresence();
            this.StatusAntigo = agsXMPP.protocol.client.ShowType.away;
            this.pictureBox4.Image = global::XMPPClienteRallevia.Properties.Resources.icone_ausente;
            Bitmap fotoidentificar = new Avatar(_usuario.Nome, XMPPClienteRallevia.Avatar.Status.away).avatar;
            if (fotoidentificar != null)
            {
                this.pictureBox4.Image = fotoidentificar;
            }
        }

        /// <summary>
        /// Sends extended-away (xa) presence rather than going unavailable, so the connection and
        /// roster stay active; the picture uses the disconnected icon or the xa avatar.
        /// </summary>
        private void desconectadoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Conexao.Show = ShowType.xa;
            this.Conexao.SendMyPresence();
            this.StatusAntigo = agsXMPP.protocol.client.ShowType.xa;
            this.pictureBox4.Image = global::XMPPClienteRallevia.Properties.Resources.icone_desconectado;
            Bitmap fotoidentificar = new Avatar(_usuario.Nome, XMPPClienteRallevia.Avatar.Status.xa).avatar;
            if (fotoidentificar != null)
            {
                this.pictureBox4.Image = fotoidentificar;
            }
        }

        /// <summary>
        /// Available presence for a second set of menu items; the behaviour matches
        /// onlineToolStripMenuItem1_Click, with StatusAntigo assigned before the picture.
        /// </summary>
        private void OnlineToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Conexao.Show = ShowType.NONE;
            this.Conexao.SendMyPresence();
            this.StatusAntigo = agsXMPP.protocol.client.ShowType.NONE;
            this.pictureBox4.Image = global::XMPPClienteRallevia.Properties.Resources.icone_disponivel;
            Bitmap fotoidentificar = new Avatar(_usuario.Nome, XMPPClienteRallevia.Avatar.Status.online).avatar;
            if (fotoidentificar != null)
            {
                this.pictureBox4.Image = new Avatar(_usuario.Nome, XMPPClienteRallevia.Avatar.Status.online).avatar;
            }
        }

        /// <summary>
        /// Busy presence for the second set of menu items, same steps as
        /// ocupadoToolStripMenuItem1_Click.
        /// </summary>
        private void OcupadoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Conexao.Show = ShowType.dnd;
            this.Conexao.SendMyPresence();
            this.StatusAntigo = agsXMPP.protocol.client.ShowType.dnd;
            this.pictureBox4.Image = global::XMPPClienteRallevia.Properties.Resources.icone_ocupado;
            Bitmap fotoidentificar = new Avatar(_usuario.Nome, XMPPClienteRallevia.Avatar.Status.dnd).avatar;
            if (fotoidentificar != null)
            {
                this.pictureBox4.Image = new Avatar(_usuario.Nome, XMPPClienteRallevia.Avatar.Status.dnd).avatar;
            }
        }

        /// <summary>
        /// Away presence for the second set of menu items, same steps as
        /// ausenteToolStripMenuItem1_Click.
        /// </summary>
        private void AusenteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Conexao.Show = ShowType.away;
            this.Conexao.SendMyPresence();
            this.StatusAntigo = agsXMPP.protocol.client.ShowType.away;
            this.pictureBox4.Image = global::XMPPClienteRallevia.Properties.Resources.icone_ausente;
            Bitmap fotoidentificar = new Avatar(_usuario.Nome, XMPPClienteRallevia.Avatar.Status.away).avatar;
            if (fotoidentificar != null)
            {
                this.pictureBox4.Image = new Avatar(_usuario.Nome, XMPPClienteRallevia.Avatar.Status.away).avatar;
            }
        }

        /// <summary>
        /// Draws a 32x32 bitmap filled with the given colour and centres the two uppercased
        /// initials on it. Both names must be non-empty because the first character of each is
        /// read. backgroundcolor is hex without the leading '#', for example "3366CC" becomes
        /// "#3366CC" for ColorConverter. The caller owns the returned bitmap; the drawing objects
        /// are disposed here.
        /// </summary>
        public Bitmap GenerateRectangleAvatar(string firstName, string lastName, string backgroundcolor)
        {
            // Example: "ana" and "silva" give "AS".
            string initials = string.Format("{0}{1}", firstName[0], lastName[0]).ToUpper();
            string color = backgroundcolor;
            int width = 32;
            int height = 32;

            Bitmap bmp = new Bitmap(width, height);
            StringFormat format = new StringFormat();
            format.Alignment = StringAlignment.Center;
            format.LineAlignment = StringAlignment.Center;
 
            // Pixel units fix the glyph height at 16 of the 32 pixels whatever the screen DPI.
            Font font = new Font("Arial", 16, FontStyle.Bold, GraphicsUnit.Pixel);

            Graphics graphics = Graphics.FromImage(bmp);
            graphics.Clear((Color)new ColorConverter().ConvertFromString("#" + color));
            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
            graphics.DrawString(initials, font, Brushes.WhiteSmoke, new RectangleF(0, 0, width, height), format);
            graphics.Flush();
            graphics.Dispose(); font.Dispose(); format.Dispose();

            return bmp;
        }
        
        private void OfflineToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Asks for confirmation; only on Yes does it set _sair, which is what lets
        /// JanelaPrincipal_FormClosing allow the close instead of cancelling it.
        /// </summary>
        private void fecharToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show(Textos.desejafechar, Textos.tituloconfirmar, MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
            {
                this._sair = true;
                Close();
            }
        }

        /// <summary>
        /// Hides the window and marks it minimized without closing it.
        /// </summary>
        private void CloseButton_Clickxxxx(object sender, EventArgs e)
        {
            this.Hide();
            this.WindowState = FormWindowState.Minimized;
        }

        /// <summary>
        /// Closing the form only minimizes it unless _sair was set first by the confirmed Fechar
        /// menu item; any other exit path that must really close has to set _sair to true before
        /// calling Close, or the close is cancelled. A Windows shutdown or logoff always closes it.
        /// </summary>
        private void JanelaPrincipal_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!_sair && e.CloseReason != CloseReason.WindowsShutDown)
            {
                e.Cancel = true;
                _sair = false;
                WindowState = FormWindowState.Minimized;
            }
        }

        /// <summary>
        /// Enter (character 13) in this box acts like clicking OK.
        /// </summary>
        private void textBox2_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar.Equals(Convert.ToChar(13)))
            {
                OK_Click(sender, e);
            }
        }

        /// <summary>
        /// Opens the meeting-invitation window non-modally.
        /// </summary>
        private void convocarUmaReuniãoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            JanelaConvocarReuniao convocarReuniao = new JanelaConvocarReuniao();
            convocarReuniao.Visible = true;
        }

        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
        } 

        /// <summary>
        /// Right-click handler for the contact tree. The node under the pointer is hit-tested at
        /// the click point; nothing happens on empty space or on the user's own bare JID. The code
        /// treats contacts as level-1 nodes when OrdenarListaContatos is 0 and as level-2 nodes
        /// when it is 1, so the menu opens for level 1 only in mode 0 and for level 2 only in mode
        /// 1. The node is selected first because the menu handlers read TreeView1.SelectedNode.
        /// </summary>
        private void TreeView1_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                Point p = new System.Drawing.Point(e.X, e.Y);

                TreeNode nodeAtPoint = this.TreeView1.GetNodeAt(p);
                if (nodeAtPoint != null && nodeAtPoint.Name != Conexao.MyJID.Bare)
                {
                    // Remote access is offered only to users whose account allows it; otherwise
                    // the item keeps its previous state.
                    if (_usuario.AcessoRemoto)
                    {
                        solicitarAcessoRemotoToolStripMenuItem.Enabled = true;
                    }
                    informaçõesDoUsuárioToolStripMenuItem.Enabled = true;
                    iniciarConversaToolStripMenuItem.Enabled = true;
                    if (nodeAtPoint.Level == 1)
                    {
                        TreeView1.SelectedNode = nodeAtPoint;

                        // A node already under Favoritos can only be removed from favourites, so
                        // the menu is shown straight away with that combination.
                        if (nodeAtPoint.Parent.Name == "Favoritos")
                        {
                            adicionarFavoritosToolStripMenuItem.Enabled = false;
                            removerFavoritosToolStripMenuItem.Enabled = true;

                            contextMenuStrip2.Show(this.TreeView1, p);
                        }
                        else if (nodeAtPoint.Parent.Name == Textos.conferences)
                        {
                            if (this._usuario.AcessoRemoto)
                            {
                                solicitarAcessoRemotoToolStripMenuItem.Enabled = false;
                            }
                            adicionarFavoritosToolStripMenuItem.Enabled = false;
                            removerFavoritosToolStripMenuItem.Enabled = false;

                            informaçõesDoUsuárioToolStripMenuItem.Enabled = false;
                            iniciarConversaToolStripMenuItem.Enabled = false;
                        }
                        else
                        {
                            // Membership in favourites is decided by matching Name against each
                            // child of no_favoritos, so a contact listed there under any node
                            // counts as a favourite.
                            bool favortiado = false;
                            foreach (TreeNode node in no_favoritos.Nodes)
                            {
                                if (node.Name == nodeAtPoint.Name)
                                {
                                    favortiado = true;
                                }
                            }
                            if (favortiado)
                            {
                                adicionarFavoritosToolStripMenuItem.Enabled = false;
                                removerFavoritosToolStripMenuItem.Enabled = true;
                            }
                            else 
                            {
                                adicionarFavoritosToolStripMenuItem.Enabled = true;
                                removerFavoritosToolStripMenuItem.Enabled = false;
                            }
                        }
                        // In mode 1, level-1 nodes are not contacts, so no menu is shown for them.
                        if (configuracoes.OrdenarListaContatos == 0)
                        {
                            contextMenuStrip2.Show(this.TreeView1, p);
                        }
                        else if (configuracoes.OrdenarListaContatos == 1)
                        {

                        }
                    }
                    else if (nodeAtPoint.Level == 2 && configuracoes.OrdenarListaContatos == 1)
                    {
                        this.TreeView1.SelectedNode = nodeAtPoint;

                        bool favortiado = false;
                        foreach (TreeNode node in no_favoritos.Nodes)
                        {
                            if (node.Name == nodeAtPoint.Name)
                            {
                                favortiado = true;
                            }
                        }
                        if (favortiado)
                        {
                            adicionarFavoritosToolStripMenuItem.Enabled = false;
                            removerFavoritosToolStripMenuItem.Enabled = true;
                        }
                        else
                        {
                            adicionarFavoritosToolStripMenuItem.Enabled = true;
                            removerFavoritosToolStripMenuItem.Enabled = false;
                        }

                        contextMenuStrip2.Show(TreeView1, p);
                    }
                }

            }
        } 

        /// <summary>
        /// Filters the contact list on every keystroke, using the search box text rather than this
        /// control's own.
        /// </summary>
        private void textBox3_TextChanged(object sender, EventArgs e)
        {
            buscaListaContatos(this.textBoxBusca.Text);
        }

        /// <summary>
        /// Starts a chat with the selected contact. A selected list-view item wins: the tree
        /// selection is discarded whenever the list has one. A tree node counts as a contact only
        /// at the level matching OrdenarListaContatos; in mode 1 a level-1 node opens nothing.
        /// </summary>
        private void iniciarConversaToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TreeNode selectedNode = this.TreeView1.SelectedNode;
            if (this.listView1.SelectedItems.Count > 0)
            {
                selectedNode = null;
            }
            if (selectedNode != null)
            {
                if (selectedNode.Level == 1)
                {
                    if (configuracoes.OrdenarListaContatos == 0)
                    {

                        iniciarConversa(selectedNode.Name);
                    }
                    else if (configuracoes.OrdenarListaContatos == 1)
                    {
                        //Nada a fazer
                    }
                }
                else if (selectedNode.Level == 2 && configuracoes.OrdenarListaContatos == 1)
                {
                    iniciarConversa(selectedNode.Name);
                }
            }
            if (this.listView1.SelectedItems.Count > 0)
            {
                ListViewItem lvi = this.listView1.SelectedItems[0];

                if (lvi != null)
                {
                    iniciarConversa(lvi.Name);
                }
            }

        }

        /// <summary>
        /// Opens or surfaces the chat window for a bare JID, never for the user's own JID. There
        /// are three cases: with no window yet, one is built if the JID is in _usuariosJid; if the
        /// stored window is disposed, it is replaced by a new one; if it is still alive, it is
        /// shown, un-minimized and raised. Any exception, such as a missing key in usuarios, is
        /// caught and only written to the console.
        /// </summary>
        private void iniciarConversa(string usuario_)
        {
            try
            {
                if (usuario_ != this.Conexao.MyJID.Bare)
                {
                    if (!janelasChat.ContainsKey(usuario_))
                    {
                        JanelaChat janelachat;
                        if (this._usuariosJid.ContainsKey(usuario_))
                        {
                            // The window receives the contact's JID, the connection, current
                            // status, the local user, the contact record, the theme, contatosDB
                            // and assinante.
                            janelachat = new JanelaChat(_usuariosJid[usuario_], this.Conexao, this.usuarios[usuario_].Status, this._usuario, this.usuarios[usuario_], configuracoes.Tema, contatosDB, assinante);
                            
                            if (configuracoes.iniciarMaximizado)
                            {
                                janelachat.WindowState = FormWindowState.Maximized;
                            }
                            _janelasChat.Add(usuario_, janelachat);
                            janelachat.Visible = true;
                        }
                        else
                        {
                            // An unknown JID only produces a console message; no window is opened.
                            Console.WriteLine("Usuario nao encontrado em _usuariosJid");
                        }
                    }
                    else
                    {
                        // A disposed form cannot be shown again, so a stale entry is dropped and
                        // rebuilt under the same key.
                        if (_janelasChat[usuario_].IsDisposed)
                        {
                            this._janelasChat.Remove(usuario_);
                            JanelaChat janelachat = new JanelaChat(usuariosJid[usuario_], this.Conexao, this.usuarios[usuario_].Status, this._usuario, this.usuarios[usuario_], configuracoes.Tema, contatosDB, assinante);
                            _janelasChat.Add(usuario_, janelachat);
                            if (configuracoes.iniciarMaximizado)
                            {
                                janelachat.WindowState = FormWindowState.Maximized;
                            }
                            janelachat.Visible = true;
                        }
                        else
                        {

                            JanelaChat janelaEncontrado = _janelasChat[usuario_];
                            janelaEncontrado.Visible = true;

                            // Only a minimized window has its state changed; a normal or maximized
                            // one keeps its size.
                            if (janelaEncontrado.WindowState == System.Windows.Forms.FormWindowState.Minimized)
                            {
                                if (configuracoes.iniciarMaximizado)
                                {
                                    janelaEncontrado.WindowState = FormWindowState.Maximized;
                                }
                                else
                                {
                                    janelaEncontrado.WindowState = FormWindowState.Normal;
                                }
                            }

                            // TopMost stays set afterwards, keeping the chat window above other
                            // windows even once it loses focus.
                            janelaEncontrado.TopMost = true;
                            janelaEncontrado.BringToFront();
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.ToString());
            }
        }
         
        /// <summary>
        /// Adds the selected contact to favourites both on the server and in the tree.
        /// AddRosterItem sends the roster item with the group "Favoritos". A copy of the contact's
        /// node is then placed under nos_unidade["Favoritos"] unless a child with the same Name is
        /// already there. As elsewhere, a selected list-view item takes precedence over the tree
        /// node.
        /// </summary>
        private void adicionarFavoritosToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TreeNode selectedNode = this.TreeView1.SelectedNode;
            if (listView1.Items.Count > 0 && this.listView1.SelectedItems.Count > 0)
            {
                selectedNode = null; 
            }
            if (selectedNode != null )
            {
                if (selectedNode.Level == 1 || selectedNode.Level == 2)
                {
                    RosterManager rosterManager = new RosterManager(this.Conexao);

                    if (this._usuariosJid.ContainsKey(selectedNode.Name))
                    {
                        rosterManager.AddRosterItem(_usuariosJid[selectedNode.Name], selectedNode.Name, "Favoritos");
                        TreeNode no_pai = nos_unidade["Favoritos"];
                        
                        bool podeinserir = true;
                        foreach (TreeNode node in no_pai.Nodes)
                        {
                            if (node.Name == selectedNode.Name)
                            {
                                podeinserir = false;
                            }
                        }
                        if (podeinserir)
                        {
                            // A clone is added because a TreeNode can belong to only one parent;
                            // the original stays in its own group.
                            TreeNode node = (TreeNode)selectedNode.Clone();
                            no_pai.Nodes.Add(node);
                        }
                    }
                }
            }
            else if (this.listView1.SelectedItems.Count > 0)
            {
                // The list path has no tree node to copy, so the node cached in nos_usuario for
                // that JID is cloned instead.
                ListViewItem lvi = this.listView1.SelectedItems[0];
                if (lvi != null)
                {
                    RosterManager rosterManager = new RosterManager(this.Conexao);

                    if (_usuariosJid.ContainsKey(lvi.Name))
                    {
                        rosterManager.AddRosterItem(_usuariosJid[lvi.Name], lvi.Name, "Favoritos");

                        TreeNode no_pai = nos_unidade["Favoritos"];

                        bool podeinserir = true;
                        foreach (TreeNode node in no_pai.Nodes)
                        {
                            if (node.Name == lvi.Name)
                            {
                                podeinserir = false;
                            }
                        }
                        if (podeinserir)
                        {
                            if (nos_usuario[lvi.Name] != null)
                            {
                                TreeNode node = (TreeNode)nos_usuario[lvi.Name].Clone();
                                no_pai.Nodes.Add(node);
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Reverses adicionarFavoritosToolStripMenuItem_Click. The roster item is updated with an
        /// empty group string, and matching nodes are removed from both nos_unidade["Favoritos"]
        /// and no_favoritos, matched by Name. The same precedence of list selection over tree
        /// selection applies.
        /// </summary>
        private void removerFavoritosToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TreeNode selectedNode = this.TreeView1.SelectedNode;
            if (this.listView1.Items.Count > 0 && this.listView1.SelectedItems.Count > 0)
            {
                selectedNode = null; 
            }

            if (selectedNode != null)
            {
                if (selectedNode.Level == 1 || selectedNode.Level == 2)
                {
                    RosterManager rosterManager = new RosterManager(this.Conexao);
                    if (_usuariosJid.ContainsKey(selectedNode.Name))
                    {
                        // Only a JID known in _usuariosJid is changed; otherwise neither the
                        // server nor the tree is touched.
                        rosterManager.UpdateRosterItem(_usuariosJid[selectedNode.Name], selectedNode.Name, "");
                        TreeNode no_pai = nos_unidade["Favoritos"];
                        foreach (TreeNode node in no_pai.Nodes)
                        {
                            if (node != null && node.Name == selectedNode.Name)
                            {
                                node.Remove();
                            }
                        }
                        foreach (TreeNode node in no_favoritos.Nodes)
                        {
                            if (node.Name == selectedNode.Name)
                            {
                                node.Remove();
                            }
                        }
                        // Refresh repaints the tree right away after the removals.
                        TreeView1.Refresh();
                    }
                }
            }
            else if (this.listView1.SelectedItems.Count > 0)
            {
                ListViewItem lvi = this.listView1.SelectedItems[0];
                if (lvi != null)
                {
                    RosterManager rosterManager = new RosterManager(this.Conexao);
                    if (_usuariosJid.ContainsKey(lvi.Name))
                    {
                        rosterManager.UpdateRosterItem(_usuariosJid[lvi.Name], lvi.Name, "");
                        TreeNode no_pai = nos_unidade["Favoritos"];
                        foreach (TreeNode node in no_pai.Nodes)
                        {
                            if (node != null && node.Name == lvi.Name)
                            {
                                node.Remove();
                            }
                        }
                        foreach (TreeNode node in no_favoritos.Nodes)
                        {
                            if (node.Name == lvi.Name)
                            {
                                node.Remove();
                            }
                        }
                        TreeView1.Refresh();

                    }
                }
            }

        }
       
        /// <summary>
        /// Adds a bookmarked conference under the conferences root node. The root is created on
        /// first use, inserted into TreeView1 and registered in nos_unidade under
        /// Textos.conferences. The Conference and its node are cached by bare JID, each only once.
        /// The node is attached only when no child already shows the same text, so two rooms named
        /// "Equipe" with different JIDs produce only one visible entry. Errors are logged to the
        /// console.
        /// </summary>
        private void adicionarNoConferencia(Conference conference)
        {
            try
            {
                if (!nos_unidade.ContainsKey(Textos.conferences))
                {
                    this.no_conferencias = new TreeNode();
                    no_conferencias = TreeView1.Nodes.Add(Textos.conferences, "- " + Textos.conferences + " -");
                    // TopNode scrolls the tree so that the new conferences root is the first
                    // visible line.
                    TreeView1.TopNode = no_conferencias;
                    this.no_conferencias.ImageIndex = 4;
                    this.no_conferencias.SelectedImageIndex = 4;
                    this.no_conferencias.ToolTipText = Textos.abrirconferencias;
                    nos_unidade.Add(Textos.conferences, no_conferencias);
                }
                if (!conferencias.ContainsKey(conference.Jid.Bare))
                {
                    this.conferencias.Add(conference.Jid.Bare, conference);
                }
                if (!nos_conferencias.ContainsKey(conference.Jid.Bare))
                {
                    TreeNode no = new TreeNode(conference.Jid.Bare);
                    no.SelectedImageIndex = 4;
                    no.ImageIndex = 4;
                    nos_conferencias.Add(conference.Jid.Bare, no);
                }
                if (nos_conferencias.ContainsKey(conference.Jid.Bare))
                {
                    // Text and Name are set only when the node is attached, so Name ends up as the
                    // bare JID, the key the remove methods use.
                    TreeNode no_pai = nos_unidade[Textos.conferences];

                    TreeNode no_filho = nos_conferencias[conference.Jid.Bare];
                    bool podeinserir = true;

                    foreach (TreeNode node in no_pai.Nodes)
                    {
                        if (node.Text.Equals(conference.Name))
                        {
                            podeinserir = false;
                        }
                    }
                    if (podeinserir)
                    {
                        no_filho.Text = conference.Name;
                        no_filho.Name = conference.Jid.Bare;
                        no_pai.Nodes.Add(no_filho);
                    }
                }
            }
            catch (Exception x)
            {
                Console.WriteLine(x.ToString());
            }
        }

        /// <summary>
        /// Same flow as adicionarNoConferencia, taking a JID and display name directly. There is no
        /// try/catch here, and the root's font is set to Arial 10. A new cached node gets its text
        /// and JID name as soon as it is created.
        /// </summary>
        private void adicionarNoConferencia2(string conferenceJid, string nome)
        {

            if (!nos_unidade.ContainsKey(Textos.conferences))
            {
                this.no_conferencias = new TreeNode();
                no_conferencias = TreeView1.Nodes.Add(Textos.conferences, "- " + Textos.conferences + " -");
                TreeView1.TopNode = no_conferencias;
                this.no_conferencias.ImageIndex = 4;
                this.no_conferencias.SelectedImageIndex = 4;
                this.no_conferencias.ToolTipText = Textos.abrirconferencias;

                Font NodeFont = new Font("Arial", 10, FontStyle.Regular);
                no_conferencias.NodeFont = NodeFont;

                nos_unidade.Add(Textos.conferences, no_conferencias);
            }

            if (!nos_conferencias.ContainsKey(conferenceJid))
            {
                TreeNode no = new TreeNode(conferenceJid);
                no.SelectedImageIndex = 4;
                no.ImageIndex = 4;
                no.Text = nome;
                no.Name = conferenceJid;
                
                Font NodeFont = new Font("Arial", 10, FontStyle.Regular);
                no_conferencias.NodeFont = NodeFont;

                nos_conferencias.Add(conferenceJid, no);
            }

            if (nos_conferencias.ContainsKey(conferenceJid))
            {
                TreeNode no_pai = nos_unidade[Textos.conferences];

                TreeNode no_filho = nos_conferencias[conferenceJid];
                bool podeinserir = true;

                // Duplicates are again detected by display name, not by JID.
                foreach (TreeNode node in no_pai.Nodes)
                {
                    if (node.Text.Equals(nome))
                    {
                        podeinserir = false;
                    }
                }
                if (podeinserir)
                {
                    no_filho.Text = nome;
                    no_filho.Name = conferenceJid;

                    Font NodeFont = new Font("Arial", 10, FontStyle.Regular);
                    no_conferencias.NodeFont = NodeFont;

                    no_pai.Nodes.Add(no_filho);
                }
            }
        }

        /// <summary>
        /// Detaches the cached node for the conference from the conferences root if it is currently
        /// attached there. The node stays in nos_conferencias and the Conference stays in
        /// conferencias, so a later add reuses them.
        /// </summary>
        private void removerNoConferencia(Conference conference)
        {
            if (nos_conferencias.ContainsKey(conference.Jid.Bare) && nos_unidade.ContainsKey(Textos.conferences))
            {
                TreeNode node_pai = nos_unidade[Textos.conferences];
                if (nos_conferencias.ContainsKey(conference.Jid.Bare))
                {
                    TreeNode node_conferencia = nos_conferencias[conference.Jid.Bare];
                    if (node_pai.Nodes.Contains(node_conferencia))
                    {
                        node_conferencia.Remove();
                    }
                }
            }
        }

        /// <summary>
        /// Removes a conference given its JID string. Nodes.Remove on TreeView1 only affects a
        /// top-level node, and node.Remove detaches the cached node from wherever it sits. The
        /// cache entry in nos_conferencias is kept.
        /// </summary>
        private void removerNoConferencia(string conferenceJid)
        {
            if (nos_conferencias.ContainsKey(conferenceJid) && nos_unidade.ContainsKey(Textos.conferences))
            {
                TreeNode node_pai = nos_unidade[Textos.conferences];
                if (nos_conferencias.ContainsKey(conferenceJid))
                {
                    TreeNode node_conferencia = nos_conferencias[conferenceJid];
                    this.TreeView1.Nodes.Remove(node_conferencia);
                    node_conferencia.Remove();
                    // onGetBookmarks may have cached a new node that never reached the tree; the shown one has the JID as Name.
                    node_pai.Nodes.RemoveByKey(conferenceJid);
                }
            }
        }

        /// <summary>
        /// Drops the whole conferences root from the tree and unregisters it, so the next add
        /// builds a new root. conferencias and nos_conferencias are left as they are.
        /// </summary>
        private void removeNoConferencias()
        {
            if (nos_unidade.ContainsKey(Textos.conferences))
            {
                TreeNode node_pai = nos_unidade[Textos.conferences];
                this.TreeView1.Nodes.Remove(node_pai);
                nos_unidade.Remove(Textos.conferences);
            }
        }
        
        /// <summary>
        /// Opens the contact-details window. The tree is used when it is visible, accepting only
        /// level-1 or level-2 nodes with a known JID; otherwise the first selected list-view item
        /// is used. In both cases the JID must be present in _usuariosJid.
        /// </summary>
        private void informaçõesDoUsuárioToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.TreeView1.Visible)
            {
                TreeNode node = this.TreeView1.SelectedNode;
                if (node != null && ( node.Level == 1 || node.Level == 2) && this._usuariosJid.ContainsKey(node.Name))
                {
                    JanelaInformacoes jInformacoes = new JanelaInformacoes(this.Conexao, this._usuariosJid[node.Name]);
                    jInformacoes.Visible = true;
                }
                
            }
            else
            {
                ListViewItem node = this.listView1.SelectedItems[0];
                if (node != null && this._usuariosJid.ContainsKey(node.Name))
                {
                    JanelaInformacoes jInformacoes = new JanelaInformacoes(this.Conexao, this._usuariosJid[node.Name]);
                    jInformacoes.Visible = true;
                }
            }
        }

        /// <summary>
        /// Refreshes _usuarioJid from the live connection before opening the user's own profile
        /// window; nothing opens when the connection has no JID.
        /// </summary>
        private void minhasInformaçõesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this._usuarioJid = this.Conexao.MyJID;
            if (this._usuarioJid != null)
            {
                JanelaInformacoesPessoais jInformacoes = new JanelaInformacoesPessoais(this.Conexao, this._usuarioJid);
                jInformacoes.Visible = true;
            }
        }

        private void checkBox2_CheckedChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The settings window gets the same configuracoes object the main window reads, so changes
        /// made there are visible here.
        /// </summary>
        private void ConfiguraçõesGeraisToolStripMenuItem_Click(object sender, EventArgs e)
        {
            JanelaConfig janelaconfig = new JanelaConfig(this.configuracoes);
            janelaconfig.Visible = true;

        }

        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Version of the assembly containing this code, read through reflection on every access.
        /// </summary>
        public static Version OwnVersion { get { return Assembly.GetExecutingAssembly().GetName().Version; } }
         
        private void button2_Click(object sender, EventArgs e)
        {
            buscaListaContatos(this.textBoxBusca.Text);
        }

        private void ajudaDoSistemaToolStripMenuItem_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.suporte.example");
        }

        /// <summary>
        /// Asks the selected tree contact for remote access, skipping the node whose Name equals
        /// the user's login. The local IPv4 address from LocalIPAddress is passed along with the
        /// peer JID and the connection.
        /// </summary>
        private void solicitarAcessoRemotoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TreeNode selectedNode = this.TreeView1.SelectedNode;
            if (selectedNode != null)
            {
                if (selectedNode.Level == 1 || selectedNode.Level == 2)
                {
                    if (selectedNode.Name != this._usuario.Login)
                    {
                        AcessoRemoto.AcessoRemoto arem = new AcessoRemoto.AcessoRemoto(this.Conexao, this._usuariosJid[selectedNode.Name], this.LocalIPAddress());
                    }
                }

            }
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

        /// <summary>
        /// Right-click handler for the list view. It selects the item under the pointer so that the
        /// menu handlers, which read SelectedItems[0], act on it. It then applies the same
        /// favourite check as the tree and shows contextMenuStrip2 at the click point; clicks on
        /// empty space do nothing.
        /// </summary>
        private void listView1_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                Point p = new System.Drawing.Point(e.X, e.Y);

                ListViewItem item = this.listView1.GetItemAt(e.X, e.Y);
                if (item != null)
                {
                    item.Selected = true;
                    int i;
                    for (i = 0; i < item.SubItems.Count; i++)
                    {
                        ListViewItem.ListViewSubItem subitem = item.SubItems[i];
                    }


                    bool favortiado = false;
                    foreach (TreeNode node in no_favoritos.Nodes)
                    {
                        if (node.Name == item.Name)
                        {
                            favortiado = true;
                        }
                    }
                    if (favortiado)
                    {
                        adicionarFavoritosToolStripMenuItem.Enabled = false;
                        removerFavoritosToolStripMenuItem.Enabled = true;
                    }
                    else
                    {
                        adicionarFavoritosToolStripMenuItem.Enabled = true;
                        removerFavoritosToolStripMenuItem.Enabled = false;
                    }


                    contextMenuStrip2.Show(this.listView1, p);
                }
            }
        } 

        /// <summary>
        /// Double-clicking a list item opens its chat through iniciarConversa; the user's own JID
        /// is ignored here as well.
        /// </summary>
        private void listView1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            Point p = new System.Drawing.Point(e.X, e.Y);

            ListViewItem node = this.listView1.GetItemAt(e.X, e.Y);
            if (node != null && node.Name != this.Conexao.MyJID.Bare)
            {
                iniciarConversa(node.Name);
            }

        }  

        /// <summary>
        /// Opens the history folder under My Documents in the shell, creating it first when
        /// missing. Starting a directory path opens it in Explorer.
        /// </summary>
        private void exibirHistóricoDeMensagensToolStripMenuItem_Click(object sender, EventArgs e)
        {
            String documentos =Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            String directory = documentos + @"\ChatSeguro Historicos\";
            System.IO.Directory.CreateDirectory(directory);
            Process myProcess = new Process();
            myProcess.StartInfo.FileName = directory;
            myProcess.Start();
            // Dispose frees only the Process object; the folder window it opened stays open.
            myProcess.Dispose();
        }

        private void enviarMensagemRápidaToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }       

        /// <summary>
        /// Enter in this box also triggers OK, like textBox2_KeyPress.
        /// </summary>
        private void textBox1_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar.Equals(Convert.ToChar(13)))
            {
                OK_Click(sender, e);
            }
        }

        /// <summary>
        /// Opens the quick-messages window with the connection and contact dictionaries, shown
        /// non-modally.
        /// </summary>
        private void mensagensRápidasToolStripMenuItem_Click(object sender, EventArgs e)
        {
            JanelaMensagensRapidas janelaMensagensRapidas = new JanelaMensagensRapidas(this.Conexao, this.usuariosJid, this.usuarios);
            janelaMensagensRapidas.Visible = true;
        }

        /// <summary>
        /// Each theme item stores the choice in configuracoes, saves it to file so it persists,
        /// then applies it to the open window with aplicarTema.
        /// </summary>
        private void estrToolStripMenuItem_Click(object sender, EventArgs e)
        {
            configuracoes.Tema = Temas.Estrelas;
            configuracoes.SaveToFile();
            aplicarTema(Temas.Estrelas);
        }

        /// <summary>
        /// Colourful theme, with the same store, save and apply order.
        /// </summary>
        private void coloridoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            configuracoes.Tema = Temas.Colorido;
            configuracoes.SaveToFile();
            aplicarTema(Temas.Colorido);
        }

        /// <summary>
        /// Vector theme, with the same store, save and apply order.
        /// </summary>
        private void vetoresToolStripMenuItem_Click(object sender, EventArgs e)
        {
            configuracoes.Tema = Temas.Vetores;
            configuracoes.SaveToFile();
            aplicarTema(Temas.Vetores);
        }

        /// <summary>
        /// Financial theme, with the same store, save and apply order.
        /// </summary>
        private void financeiroToolStripMenuItem_Click(object sender, EventArgs e)
        {
            configuracoes.Tema = Temas.Financeiro;
            configuracoes.SaveToFile();
            aplicarTema(Temas.Financeiro);
        }

        /// <summary>
        /// World theme, with the same store, save and apply order.
        /// </summary>
        private void mundoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            configuracoes.Tema = Temas.Mundo;
            configuracoes.SaveToFile();
            aplicarTema(Temas.Mundo);
        }

        private void listView1_Enter(object sender, EventArgs e)
        {
            
        }

        private void listView1_KeyPress(object sender, KeyPressEventArgs e)
        {
        }
    }
}
