/*
 * Event handlers for the main chat window. The Enter key opens a conversation from the contact
 * list or tree, and a menu item starts a conference. Other handlers switch the theme or language
 * and save the choice, and change how contacts are ordered. LoadImageFromUrl downloads a picture
 * through the configured proxy. Language changes rebuild every control with InitializeComponent
 * under the new UI culture, reload settings and reconnect. Changing the order rebuilds the contact
 * tree from the usuarios map.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace XMPPClienteRallevia {
    public partial class JanelaPrincipal : Form {
        /// <summary>
        /// Enter opens a conversation keyed by the Name of the first selected item. With no
        /// selection the key press does nothing.
        /// </summary>
        private void listView1_KeyDown(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.Return && listView1.SelectedItems.Count > 0 && listView1.SelectedItems[0] != null) {
                this.iniciarConversa(listView1.SelectedItems[0].Name);
                return;
            }
        }

        /// <summary>
        /// Conversations start only from nodes at depth 1 or 2. Root nodes, such as the favorites
        /// group added in recarregarListaContatos, ignore Enter.
        /// </summary>
        private void TreeView1_KeyDown(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.Return) {
                var treeView = (TreeView)sender;
                TreeNode treeNode = treeView.SelectedNode;
                if (treeNode != null) {
                    if (treeNode.Level == 1 || treeNode.Level == 2) {
                        this.iniciarConversa(treeNode.Name);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// The removal handler is attached before the window is shown, so it is in place for the
        /// window's whole visible life.
        /// </summary>
        private void iniciarUmaConferênciaToolStripMenuItem_Click(object sender, EventArgs e) {

            JanelaMUC jm = new JanelaMUC(this.Conexao, jid, usuarios, _usuariosJid, _usuario);
            jm.ConferenceRemoved += new EventHandler<ConferenceRemovedEventArgs>(jm_ConferenceRemoved);

            // The conference window may already be disposed when its constructor returns, so it is
            // shown only while still alive.
            if (!jm.IsDisposed) {
                jm.Visible = true;
            }

            string confName = jm.getConferenceName();

            // The conference is registered in the static _janelasMUC map, keyed by its jid, and
            // added to the tree only when both its name and its jid are non-null.
            if (confName != null) {
                string confJid = jm.getConferenceJid();
                if (confName != null && confJid != null) {
                    JanelaPrincipal._janelasMUC.Add(confJid, jm);

                    this.adicionarNoConferencia2(confJid, confName);
                }
            }
        }

        /// <summary>
        /// Event path for naming a conference. It adds the tree node the same way the menu path
        /// does.
        /// </summary>
        public void jm_ConferenceNameAdded(object sender, ConferenceNameAddedEventArgs e) {
            this.adicionarNoConferencia2(e.conferenceJid, e.conferenceName);
        }

        /// <summary>
        /// Each theme handler sets the theme, saves the settings and then applies the theme, so the
        /// choice survives a restart.
        /// </summary>
        private void analiseToolStripMenuItem_Click(object sender, EventArgs e) {
            this.configuracoes.Tema = Temas.Analise;
            this.configuracoes.SaveToFile();
            this.aplicarTema(Temas.Analise);
        }

        private void bolsaToolStripMenuItem_Click(object sender, EventArgs e) {
            this.configuracoes.Tema = Temas.Bolsa;
            this.configuracoes.SaveToFile();
            this.aplicarTema(Temas.Bolsa);
        }

        private void vendasToolStripMenuItem_Click(object sender, EventArgs e) {
            this.configuracoes.Tema = Temas.Vendas;
            this.configuracoes.SaveToFile();
            this.aplicarTema(Temas.Vendas);
        }

        /// <summary>
        /// Any failure, whether network, proxy or image decoding, is written to the console and
        /// leaves the PictureBox unchanged.
        /// </summary>
        public void LoadImageFromUrl(string url, PictureBox pb) {
            try {
                var webRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);

                // PROXY
                if (configuracoes.UsarProxy) {
                    this.myproxy = new System.Net.WebProxy("http://"+configuracoes.ServidorProxy+":"+configuracoes.PortaProxy);
                    this.myproxy.UseDefaultCredentials = true;
                    webRequest.Proxy = this.myproxy;

                    // Explicit credentials are set only when both the user and the password are
                    // non-empty; otherwise the default credentials set above are kept.
                    if ((configuracoes.UsuarioProxy != "") && (configuracoes.SenhaProxy != "")) {
                        this.myproxy.Credentials = new System.Net.NetworkCredential(configuracoes.UsuarioProxy, configuracoes.SenhaProxy);
                    }
                }else if (!configuracoes.UsarProxyWindows) {
                    // A null proxy forces a direct connection. When UsarProxyWindows is set, the
                    // request keeps its default proxy.
                    webRequest.Proxy = null;
                }

                // The image keeps reading its stream, so it gets its own copy; the response is
                // released even when the data is no image.
                var ms = new System.IO.MemoryStream();
                using (System.Net.HttpWebResponse webResponse = (System.Net.HttpWebResponse)webRequest.GetResponse())
                    webResponse.GetResponseStream().CopyTo(ms);
                var image = Image.FromStream(ms);
                // StretchImage scales the picture to fill the box, ignoring its aspect ratio.
                pb.SizeMode = PictureBoxSizeMode.StretchImage;
                pb.Image = image;
            } catch (Exception ex) {
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Restoring from the tray icon needs all three steps: show the form, leave the minimized
        /// state and bring it to the front.
        /// </summary>
        private void trayIcon_MouseDoubleClick(object sender, MouseEventArgs e) {
            base.Show();
            this.WindowState = FormWindowState.Normal;
            this.Focus();
        }

        private void JanelaPrincipal_Load(object sender, EventArgs e) {
        }

        private void linkLabel2_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            // Process.Start with a URL hands it to the shell, which opens the default browser.
            System.Diagnostics.Process.Start("http://www.portal.example/admin/cadastro/");
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            System.Diagnostics.Process.Start("http://www.portal.example/admin/");
        }

        /// <summary>
        /// The UI culture is set before InitializeComponent, so the rebuilt controls load resources
        /// for the new language. Controls are cleared first; otherwise a second set of controls
        /// would be added on top of the old one.
        /// </summary>
        private void englishToolStripMenuItem_Click(object sender, EventArgs e) {
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-US");
            this.configuracoes.Idioma = "en-US";
            this.configuracoes.SaveToFile();
            this.Controls.Clear();
            InitializeComponent();
            // carregarConfig reapplies the saved settings to the freshly created controls.
            this.carregarConfig();

            // Reconnecting happens only while authenticated, so a logged-out user is not connected
            // by a language change.
            if (this.Conexao.Authenticated) {
                this.desconectar();
                this.Conectar();
            }
        }

        /// <summary>
        /// Same steps as the English handler. Saving before or after the culture change gives the
        /// same result.
        /// </summary>
        private void portugueseToolStripMenuItem_Click(object sender, EventArgs e) {
            this.configuracoes.Idioma = "pt-BR";
            this.configuracoes.SaveToFile();
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("pt-BR");
            this.Controls.Clear();
            InitializeComponent();
            this.carregarConfig();

            if (this.Conexao.Authenticated) {
                this.desconectar();
                this.Conectar();
            }
        }

        private void españolToolStripMenuItem_Click(object sender, EventArgs e) {
            this.configuracoes.Idioma = "es-ES";
            this.configuracoes.SaveToFile();
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("es-ES");
            this.Controls.Clear();
            InitializeComponent();
            this.carregarConfig();

            if (this.Conexao.Authenticated) {
                this.desconectar();
                this.Conectar();
            }
        }

        private void italianoToolStripMenuItem_Click(object sender, EventArgs e) {
            this.configuracoes.Idioma = "it-IT";
            this.configuracoes.SaveToFile();
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("it-IT");
            this.Controls.Clear();
            InitializeComponent();
            this.carregarConfig();

            if (this.Conexao.Authenticated) {
                this.desconectar();
                this.Conectar();
            }
        }

        private void JanelaPrincipal_Activated(object sender, EventArgs e) {
        }

        private void atenderClientesOnlineToolStripMenuItem_Click(object sender, EventArgs e) {
            JanelaAtenderClientes jac = new JanelaAtenderClientes();
            jac.Show();
        }

        private void notifyIcon1_BalloonTipClosed(object sender, EventArgs e) {
        }

        private void setorEUnidadeToolStripMenuItem_Click(object sender, EventArgs e) {
            // Sector-and-unit ordering is saved and the list rebuilt only when the value actually
            // changes. The unit handler below always saves and rebuilds.
            if (this.configuracoes.OrdenarListaContatos != 1) {
                this.configuracoes.OrdenarListaContatos = 1;
                this.configuracoes.SaveToFile();
                this.recarregarListaContatos();
            }
        }

        private void unidadeToolStripMenuItem_Click(object sender, EventArgs e) {
            this.configuracoes.OrdenarListaContatos = 0;
            this.configuracoes.SaveToFile();
            this.recarregarListaContatos();
        }

        /// <summary>
        /// Rebuilds the contact tree from scratch. Favorites go at the top, every user from
        /// usuarios is re-added, and the conferences node comes last.
        /// </summary>
        private void recarregarListaContatos() {
            this.TreeView1.Nodes.Clear();
            // nos_unidade is emptied together with the tree, so the favorites key is always absent
            // at the check that follows.
            this.nos_unidade.Clear();

            if (!this.nos_unidade.ContainsKey("Favoritos")) {
                // The favorites node is created only on the first rebuild. Later rebuilds re-add
                // the stored node, which keeps its image and tooltip.
                if (this.no_favoritos == null) {
                    this.no_favoritos = new TreeNode();
                    // Nodes.Add(key, text) returns the node it creates, and that node replaces the
                    // one built on the line above.
                    this.no_favoritos = this.TreeView1.Nodes.Add("Favoritos", "- Favoritos -");
                    this.TreeView1.TopNode = this.no_favoritos;
                    this.no_favoritos.ImageIndex = 5;
                    this.no_favoritos.SelectedImageIndex = 5;
                    this.no_favoritos.ToolTipText = (Textos.abrirfavoritos);

                    this.nos_unidade.Add("Favoritos", this.no_favoritos);
                } else {
                    this.nos_unidade.Add("Favoritos", this.no_favoritos);
                    this.TreeView1.Nodes.Add(this.no_favoritos);
                }
            }

            this.TreeView1.TopNode = this.no_favoritos;

            foreach (KeyValuePair<string, Usuario> kp in this.usuarios) {
                this.adicionaUsuario(kp.Value);
            }
            // The conferences node is kept between rebuilds and re-added after the users only if
            // it already exists.
            if (no_conferencias != null) {
                this.TreeView1.Nodes.Add(this.no_conferencias);
            }
            // Expanding happens after all nodes are added, so users and conferences open as well.
            if (this.configuracoes.listaContatosExpandida) {
                this.TreeView1.ExpandAll();
            }
        }

        /// <summary>
        /// Clearing the search box also hides the clear label, which matters only while there is
        /// search text.
        /// </summary>
        private void label_xbusca_Click(object sender, EventArgs e) {
            this.textBoxBusca.Text = "";
            this.label_xbusca.Visible = false;
        }

        protected override void Dispose(bool disposing) {
            // components holds designer-created resources such as timers and tray icons and may be
            // null when none were added.
            if (disposing && this.components != null) {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
