/*
 * Sends one typed text to many XMPP contacts at once, either as a chat message or as an alert. The
 * constructor takes the open connection and two dictionaries: usuarios holds user records with
 * name, unit and sector, and usuariosJid maps a key to a JID (the user's Login in
 * carregarUsuarios). carregarUsuarios fills three pick lists for users, units and sectors. button1
 * copies the picked users, or every user of a picked unit or sector, into the recipient list
 * listBox1. button4 sends to that list, or to every entry of usuariosJid when checkBox1 is
 * checked, and writes each chat message (not alerts) to historico.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using XMPPClienteRallevia;
using agsXMPP;
using System.Security.Cryptography;


namespace XMPPClienteRallevia
{
    public class JanelaEnviarMensagemRapida : Form
    {
        private IContainer components;
        /// <summary>
        /// Items come from resources; comboBox1_SelectedIndexChanged switches tabs only when the
        /// chosen text matches one of its three literal names exactly.
        /// </summary>
        private ComboBox comboBox1;
        private TabControl tabControl1;
        private TabPage tabPage1;
        private TabPage tabPage2;
        private TabPage tabPage3;
        /// <summary>
        /// Message text; alerts and sector sends turn each newline into &lt;br&gt;, user and unit
        /// chat sends keep it as typed.
        /// </summary>
        private RichTextBox richTextBox1;
        /// <summary>
        /// Recipient list; it holds UsuarioItem objects taken from listBoxUsuarios, so its Contains
        /// checks compare against those same instances.
        /// </summary>
        private ListBox listBox1;
        private Button button1;
        private Button button2;
        private Label label1;
        private Button button3;
        private ProgressBar progressBar1;
        private Button button4;
        /// <summary>
        /// One item per loaded user record, with its JID set and TipoUsuario true.
        /// </summary>
        private ListBox listBoxUsuarios;
        private ListBox listBoxUnidades;
        private ListBox listBoxSetores;
        private XmppClientConnection Conexao;
        /// <summary>
        /// Indexed by a user's Login when sending to units and sectors, and by the own bare JID to
        /// build the history label.
        /// </summary>
        private Dictionary<string, agsXMPP.Jid> usuariosJid;
        private Dictionary<string, Usuario> usuarios;
        /// <summary>
        /// Read only as the progress bar's first Maximum in button4_Click; each send branch then
        /// sets its own Maximum.
        /// </summary>
        private List<Jid> listaEnvio = new List<Jid>();
        /// <summary>
        /// When checked, button4 sends to every usuariosJid entry and the pick controls are
        /// disabled.
        /// </summary>
        private CheckBox checkBox1;
        private Label label7;
        /// <summary>
        /// When checked, each recipient gets an alert through enviarAlerta instead of a chat
        /// message.
        /// </summary>
        private CheckBox checkboxalerta;

        /// <summary>
        /// Receives one formatted line per chat message sent, filed under the recipient's and the
        /// sender's bare JIDs.
        /// </summary>
        private Historico historico = new Historico();
        private Config configuracoes; 

        /// <summary>
        /// Libere todos os recursos que estão sendo usados.
        /// </summary>
        /// <param name="disposing">verdade se for necessário descartar os recursos gerenciados; caso contrário, falso.</param>
        protected override void Dispose(bool disposing)
        {
            // components is released only on an explicit dispose; the base call releases the
            // controls added in InitializeComponent.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Código gerado pelo Designer de Formulários do Windows

        /// <summary>
        /// Método necessário para suporte ao Designer - não modifique 
        /// o conteúdo deste método com o editor de código.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(JanelaEnviarMensagemRapida));
            comboBox1 = new ComboBox();
            tabControl1 = new TabControl();
            tabPage1 = new TabPage();
            listBoxUsuarios = new ListBox();
            tabPage2 = new TabPage();
            listBoxUnidades = new ListBox();
            tabPage3 = new TabPage();
            listBoxSetores = new ListBox();
            richTextBox1 = new RichTextBox();
            listBox1 = new ListBox();
            button1 = new Button();
            button2 = new Button();
            label1 = new Label();
            button3 = new Button();
            progressBar1 = new ProgressBar();
            button4 = new Button();
            checkBox1 = new CheckBox();
            label7 = new Label();
            checkboxalerta = new CheckBox();
            tabControl1.SuspendLayout();
            tabPage1.SuspendLayout();
            tabPage2.SuspendLayout();
            tabPage3.SuspendLayout();
            SuspendLayout();
            // comboBox1
            comboBox1.FormattingEnabled = true;
            comboBox1.Items.AddRange(new object[] {
            resources.GetString("comboBox1.Items"),
            resources.GetString("comboBox1.Items1"),
            resources.GetString("comboBox1.Items2")});
            resources.ApplyResources(comboBox1, "comboBox1");
            comboBox1.Name = "comboBox1";
            comboBox1.SelectedIndexChanged += new EventHandler(comboBox1_SelectedIndexChanged);
            // tabControl1
            tabControl1.Controls.Add(tabPage1);
            tabControl1.Controls.Add(tabPage2);
            tabControl1.Controls.Add(tabPage3);
            resources.ApplyResources(tabControl1, "tabControl1");
            tabControl1.Name = "tabControl1";
            tabControl1.ImageList = new ImageList();
            tabControl1.SelectedIndex = 0;
            // tabPage1
            tabPage1.Controls.Add(listBoxUsuarios);
            tabPage1.ImageKey = Textos.atencaoconfirmaenvio;
            resources.ApplyResources(tabPage1, "tabPage1");
            tabPage1.Name = "tabPage1";
            tabPage1.ToolTipText = Textos.atencaoconfirmaenvio;
            tabPage1.UseVisualStyleBackColor = true;
            // listBoxUsuarios
            listBoxUsuarios.FormattingEnabled = true;
            resources.ApplyResources(listBoxUsuarios, "listBoxUsuarios");
            listBoxUsuarios.Name = "listBoxUsuarios";
            listBoxUsuarios.SelectionMode = SelectionMode.MultiExtended;
            listBoxUsuarios.Sorted = true;
            // tabPage2
            tabPage2.Controls.Add(listBoxUnidades);
            tabPage2.ImageKey = Textos.atencaoconfirmaenvio;
            resources.ApplyResources(tabPage2, "tabPage2");
            tabPage2.Name = "tabPage2";
            tabPage2.ToolTipText = Textos.atencaoconfirmaenvio;
            tabPage2.UseVisualStyleBackColor = true;
            // listBoxUnidades
            listBoxUnidades.FormattingEnabled = true;
            resources.ApplyResources(listBoxUnidades, "listBoxUnidades");
            listBoxUnidades.Name = "listBoxUnidades";
            listBoxUnidades.SelectionMode = SelectionMode.MultiExtended;
            // tabPage3
            tabPage3.Controls.Add(listBoxSetores);
            tabPage3.ImageKey = Textos.atencaoconfirmaenvio;
            resources.ApplyResources(tabPage3, "tabPage3");
            tabPage3.Name = "tabPage3";
            tabPage3.ToolTipText = Textos.atencaoconfirmaenvio;
            tabPage3.UseVisualStyleBackColor = true;
            // listBoxSetores
            listBoxSetores.FormattingEnabled = true;
            resources.ApplyResources(listBoxSetores, "listBoxSetores");
            listBoxSetores.Name = "listBoxSetores";
            listBoxSetores.SelectionMode = SelectionMode.MultiExtended;
            // richTextBox1
            resources.ApplyResources(richTextBox1, "richTextBox1");
            richTextBox1.Name = "richTextBox1";
            richTextBox1.Text = Textos.String1;
            // listBox1
            listBox1.FormattingEnabled = true;
            resources.ApplyResources(listBox1, "listBox1");
            listBox1.Name = "listBox1";
            listBox1.SelectionMode = SelectionMode.MultiExtended;
            // button1
            button1.ImageKey = Textos.atencaoconfirmaenvio;
            resources.ApplyResources(button1, "button1");
            button1.Name = "button1";
            button1.UseVisualStyleBackColor = true;
            button1.Click += new EventHandler(button1_Click);
            // button2
            button2.ImageKey = Textos.atencaoconfirmaenvio;
            resources.ApplyResources(button2, "button2");
            button2.Name = "button2";
            button2.UseVisualStyleBackColor = true;
            button2.Click += new EventHandler(button2_Click);
            // label1
            resources.ApplyResources(label1, "label1");
            label1.ImageKey = Textos.atencaoconfirmaenvio;
            label1.Name = "label1";
            // button3
            resources.ApplyResources(button3, "button3");
            button3.ImageKey = Textos.atencaoconfirmaenvio;
            button3.Name = "button3";
            button3.UseVisualStyleBackColor = true;
            button3.Click += new EventHandler(button3_Click);
            // progressBar1
            resources.ApplyResources(progressBar1, "progressBar1");
            progressBar1.Name = "progressBar1";
            // button4
            resources.ApplyResources(button4, "button4");
            button4.ImageKey = Textos.atencaoconfirmaenvio;
            button4.Name = "button4";
            button4.UseVisualStyleBackColor = true;
            button4.Click += new EventHandler(button4_Click);
            // checkBox1
            resources.ApplyResources(checkBox1, "checkBox1");
            checkBox1.ImageKey = Textos.atencaoconfirmaenvio;
            checkBox1.Name = "checkBox1";
            checkBox1.UseVisualStyleBackColor = true;
            checkBox1.CheckedChanged += new EventHandler(checkBox1_CheckedChanged);
            // label7
            resources.ApplyResources(label7, "label7");
            label7.ImageKey = Textos.atencaoconfirmaenvio;
            label7.Name = "label7";
            // checkboxalerta
            resources.ApplyResources(checkboxalerta, "checkboxalerta");
            checkboxalerta.Name = "checkboxalerta";
            checkboxalerta.UseVisualStyleBackColor = true;
            // JanelaEnviarMensagemRapida
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(checkboxalerta);
            Controls.Add(label7);
            Controls.Add(checkBox1);
            Controls.Add(button3);
            Controls.Add(progressBar1);
            Controls.Add(button4);
            Controls.Add(label1);
            Controls.Add(button2);
            Controls.Add(button1);
            Controls.Add(listBox1);
            Controls.Add(richTextBox1);
            Controls.Add(tabControl1);
            Controls.Add(comboBox1);
            Name = "JanelaEnviarMensagemRapida";
            tabControl1.ResumeLayout(false);
            tabPage1.ResumeLayout(false);
            tabPage2.ResumeLayout(false);
            tabPage3.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();

        }

        #endregion

        public JanelaEnviarMensagemRapida(XmppClientConnection Conexao, Dictionary<string, agsXMPP.Jid> usuariosJid, Dictionary<string, Usuario> usuarios)
        {
            
            
            
            // Must run first: carregarUsuarios fills list boxes that this call creates.
            InitializeComponent();
            configuracoes = Config.Instance;
            // The warning window is shown without blocking (Visible, not ShowDialog), so
            // construction goes on while it stays on top; the config flag suppresses it.
            if (!configuracoes.ignorarAvisoMensagemGlobal)
            {
                JanelaMensagemRapidaAtencao janelaAtencao = new JanelaMensagemRapidaAtencao();
                janelaAtencao.TopMost = true;
                janelaAtencao.Visible = true;
            }   
            
            this.Conexao = Conexao;
            this.usuariosJid = usuariosJid;
            this.usuarios = usuarios;
            
            // Runs after the dictionaries are stored, since it iterates them.
            carregarUsuarios();
        }
        
        /// <summary>
        /// Builds one user item per record and one item per distinct unit and sector. Example: Nome
        /// "N1", Setor "S1", Unidade "U1" gives the user label "N1 - S1 - U1" plus unit item "U1"
        /// and sector item "S1", unless those already exist.
        /// </summary>
        public void carregarUsuarios()
        {
            // With Sorted set, each added item is inserted in alphabetical order instead of
            // appended.
            listBoxSetores.Sorted = true;
            listBoxUnidades.Sorted = true;
            listBoxUsuarios.Sorted = true;
            foreach (KeyValuePair<string,Usuario> usuario in usuarios)
            {
                // A record passes if any one of the three fields is non-null; null fields join the
                // label as empty text.
                if (usuario.Value.Nome != null || usuario.Value.Unidade != null || usuario.Value.Setor != null)
                {
                    // Any exception skips the rest of this record silently; items already added
                    // for it stay in their lists.
                    try
                    {
                        UsuarioItem itemUsuario = new UsuarioItem(usuario.Value.Nome +" - "+ usuario.Value.Setor +" - "+ usuario.Value.Unidade);
                        // The indexer throws KeyNotFoundException for a Login absent from
                        // usuariosJid; that happens before the Add below, so such a user gets no
                        // item at all.
                        itemUsuario.jid = usuariosJid[usuario.Value.Login];
                        itemUsuario.TipoUsuario = true;
                        listBoxUsuarios.Items.Add(itemUsuario);
                    
                        bool add = true;
                    
                        // Linear scan for an existing unit of the same name, so a unit shared by
                        // many users is listed once; cost grows with units times users.
                        foreach (UsuarioItem item in listBoxUnidades.Items)
                        {
                            if (item.TipoUnidade && item.Nome == usuario.Value.Unidade)
                            {
                                add = false;
                            }
                        }
                        if (add)
                        {
                            UsuarioItem itemUnidade = new UsuarioItem(usuario.Value.Unidade.ToString());
                            itemUnidade.TipoUnidade = true;
                            listBoxUnidades.Items.Add(itemUnidade);
                        }

                        add = true;

                        // Same deduplication as for units, matched on TipoSetor and the sector
                        // name.
                        foreach (UsuarioItem item in listBoxSetores.Items)
                        {
                            if (item.TipoSetor && item.Nome == usuario.Value.Setor)
                            {
                                add = false;
                            }
                        }
                        if (add)
                        {
                            UsuarioItem itemSetor = new UsuarioItem(usuario.Value.Setor);
                            itemSetor.TipoSetor = true;
                            listBoxSetores.Items.Add(itemSetor);
                        }
                    }
                    catch (Exception)
                    {
                        
                    }
                    
                    
                }
            }
        }

        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Items are plain strings; any text outside the three cases leaves the current tab as
            // it was.
            string opcao = (string)comboBox1.SelectedItem;
            switch (opcao)
            {
                case "Usuários":
                    tabControl1.SelectedIndex = 0;
                    break;
                case "Unidades":
                    tabControl1.SelectedIndex = 1;
                    break;
                case "Setores":
                    tabControl1.SelectedIndex = 2;
                    break;
            }
        }

        /// <summary>
        /// Only the selection on the visible tab is used; selections left on the other tabs are
        /// ignored.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            if (tabControl1.SelectedIndex == 0)
            {
                foreach (UsuarioItem item in listBoxUsuarios.SelectedItems)
                {
                    // Prevents the same user item from being listed twice.
                    if (!listBox1.Items.Contains(item))
                    {
                        listBox1.Items.Add(item);
                    }   
                }
            }
            else if (tabControl1.SelectedIndex == 1)
            {
                foreach (UsuarioItem item in listBoxUnidades.SelectedItems)
                {
                    if (!listBox1.Items.Contains(item))
                    {
                        // Expands a unit into its users: for unit "U1", every record whose Unidade
                        // equals "U1" is looked up in the user list by Login.
                        foreach (KeyValuePair<string,Usuario> usuario in usuarios)
                        {
                            if (item.Nome == usuario.Value.Unidade)
                            {
                                // Returns null when no user item matches; such users are skipped
                                // rather than added.
                                UsuarioItem item2 = getUsuarioItem(usuario.Value.Login);
                                if (item2 != null && !listBox1.Items.Contains(item2))
                                {
                                    listBox1.Items.Add(item2);
                                }
                            }
                        }
                   
                    }
                }
            }
            else if (tabControl1.SelectedIndex == 2)
            {
                foreach (UsuarioItem item in listBoxSetores.SelectedItems)
                {
                    if (!listBox1.Items.Contains(item))
                    {
                        foreach (KeyValuePair<string,Usuario> usuario in usuarios)
                        {
                            // Sector expansion works the same way, matching the record's Setor.
                            if (item.Nome == usuario.Value.Setor)
                            {
                                UsuarioItem item2 = getUsuarioItem(usuario.Value.Login);
                                if (item2 != null && !listBox1.Items.Contains(item2))
                                {
                                    listBox1.Items.Add(item2);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Linear scan that compares the passed string with each item's JID in string form, so it
        /// finds a user only when that text equals the whole JID string; the first match wins, null
        /// when none does.
        /// </summary>
        private UsuarioItem getUsuarioItem(string jid)
        {
            foreach (UsuarioItem item in listBoxUsuarios.Items)
            {
                if (jid == (string)item.jid)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// SelectedItem is the first selected item; each removal lowers SelectedItems.Count, so
        /// three selected items take three passes and the loop ends when none remain.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            while (listBox1.SelectedItems.Count > 0)
            {
                listBox1.Items.Remove(listBox1.SelectedItem);
            }
        }

        /// <summary>
        /// Checks run in order: empty text, then send-to-all, then the recipient list, else a
        /// warning. An exception stops the loop midway: messages already sent stay sent, the text
        /// is kept and the form stays open.
        /// </summary>
        private void button4_Click(object sender, EventArgs e)
        {
            try
            {
                if (richTextBox1.TextLength > 0)
                {
                    progressBar1.Visible = true;
                    progressBar1.Maximum = listaEnvio.Count;
                    int progressBarValue = 0;
                    
                    if (checkBox1.Checked)
                    {
                        // Answering No leaves the form open with the text unchanged.
                        if(MessageBox.Show(Textos.atencaoconfirmaenvio,Textos.tituloconfirmar,MessageBoxButtons.YesNo,MessageBoxIcon.Question) == DialogResult.Yes)
                        {
                            // Every entry of usuariosJid is counted toward progress, including
                            // null JIDs, which are skipped.
                            progressBar1.Maximum = usuariosJid.Count;

                            foreach (KeyValuePair<string, Jid> jidMontado in usuariosJid)
                            {
                                progressBarValue ++;

                                if (checkboxalerta.Checked)
                                {
                                    if (jidMontado.Value != null)
                                    {
                                        enviarAlerta(jidMontado.Value);
                                    }
                                }
                                else if (jidMontado.Value != null)
                                {
                                    agsXMPP.protocol.client.Message MsgTexto = new agsXMPP.protocol.client.Message();

                                    MsgTexto.Type = agsXMPP.protocol.client.MessageType.chat;
                                    MsgTexto.To = jidMontado.Value;
                                    // The prefix is added but newlines are not converted in this
                                    // branch.
                                    MsgTexto.Body = "MSG Global: " + richTextBox1.Text;

                                    Conexao.Send(MsgTexto);


                                    // Label shown in history: the own bare JID, replaced by
                                    // usuariosJid's value for that key when one exists.
                                    string jidSalvar = Conexao.MyJID.Bare;
                                    if (usuariosJid.ContainsKey(Conexao.MyJID.Bare))
                                    {
                                        jidSalvar = (string)usuariosJid[Conexao.MyJID.Bare];
                                    }

                                    // The history line is the bracketed "dd/MM/yyyy HH:mm"
                                    // timestamp, then the label with no space, then ": " and the
                                    // body, e.g. "...]label: MSG Global: text".
                                    String timeStamp = "[" + DateTime.Now.ToString("dd/MM/yyyy HH:mm") + "]";
                                    string textoformatar = timeStamp + jidSalvar + ": " + MsgTexto.Body;
                                    historico.salvarMensagem(textoformatar, MsgTexto.To.Bare, Conexao.MyJID.Bare);

                                    
                                }
                                // progressBarValue ends at usuariosJid.Count, which equals Maximum
                                // here.
                                progressBar1.Value = progressBarValue;
                            }
                            // Clearing, the confirmation and closing happen only once the whole
                            // loop has finished without an exception.
                            richTextBox1.Text = "";
                            MessageBox.Show(Textos.mensagemenviada, Textos.tituloaviso, MessageBoxButtons.OK, MessageBoxIcon.Exclamation); 
                            this.Close();
                        }
                    }
                    else if (listBox1.Items.Count > 0)
                    {
                        if (MessageBox.Show(Textos.confirmaoenvio, Textos.tituloconfirmar, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        {
                            // progressBarValue counts only user items, so it never exceeds this
                            // item count; ProgressBar.Value would throw if set above Maximum.
                            progressBar1.Maximum = listBox1.Items.Count;

                            foreach (UsuarioItem item in listBox1.Items)
                            {
                                // The three type flags are tested separately, so an item with more
                                // than one flag set is sent once per flag.
                                if (item.TipoUsuario)
                                {
                                    progressBarValue++;
                                    if (checkboxalerta.Checked)
                                    {
                                        // item.jid converts to string for enviarAlerta, which
                                        // turns it back into a Jid.
                                        enviarAlerta(item.jid);
                                    }
                                    else {

                                        agsXMPP.protocol.client.Message MsgTexto = new agsXMPP.protocol.client.Message();
                                        MsgTexto.Type = agsXMPP.protocol.client.MessageType.chat;
                                        MsgTexto.To = item.jid;
                                        MsgTexto.Body = "MSG Global: " + richTextBox1.Text;
                                        Conexao.Send(MsgTexto);


                                        string jidSalvar = Conexao.MyJID.Bare;
                                        if (usuariosJid.ContainsKey(Conexao.MyJID.Bare))
                                        {
                                            jidSalvar = (string)usuariosJid[Conexao.MyJID.Bare];
                                        }

                                        String timeStamp = "[" + DateTime.Now.ToString("dd/MM/yyyy HH:mm") + "]";
                                        string textoformatar = timeStamp + jidSalvar + ": " + MsgTexto.Body;
                                        historico.salvarMensagem(textoformatar, MsgTexto.To.Bare, Conexao.MyJID.Bare);
                                    }

                                    progressBar1.Value = progressBarValue;
                                    
                                }
                                if (item.TipoUnidade)
                                {
                                    // Sends to every record in the unit, whether or not an earlier
                                    // item already covered that user; a Login absent from
                                    // usuariosJid throws here and ends the whole send through the
                                    // outer catch.
                                    foreach (KeyValuePair<string, Usuario> usuario in usuarios)
                                    {
                                        if (item.Nome == usuario.Value.Unidade)
                                        {
                                            if (checkboxalerta.Checked)
                                            {
                                                enviarAlerta(usuariosJid[usuario.Value.Login]);
                                            }
                                            else
                                            {
                                                agsXMPP.protocol.client.Message MsgTexto = new agsXMPP.protocol.client.Message();
                                                MsgTexto.Type = agsXMPP.protocol.client.MessageType.chat;
                                                MsgTexto.To = usuariosJid[usuario.Value.Login];
                                                MsgTexto.Body = "MSG Global: " + richTextBox1.Text;

                                                Conexao.Send(MsgTexto);

                                                string jidSalvar = Conexao.MyJID.Bare;
                                                if (usuariosJid.ContainsKey(Conexao.MyJID.Bare))
                                                {
                                                    jidSalvar = (string)usuariosJid[Conexao.MyJID.Bare];
                                                }

                                                String timeStamp = "[" + DateTime.Now.ToString("dd/MM/yyyy HH:mm") + "]";
                                                string textoformatar = timeStamp + jidSalvar + ": " + MsgTexto.Body;
                                                historico.salvarMensagem(textoformatar, MsgTexto.To.Bare, Conexao.MyJID.Bare);
                                            }
                                            
                                        }
                                    }
                                
                                }
                                
                                if (item.TipoSetor)
                                {
                                    foreach (KeyValuePair<string, Usuario> usuario in usuarios)
                                    {
                                        if (item.Nome == usuario.Value.Setor)
                                        {
                                            if (checkboxalerta.Checked)
                                            {
                                                enviarAlerta(usuariosJid[usuario.Value.Login]);
                                            }
                                            else
                                            {
                                                agsXMPP.protocol.client.Message MsgTexto = new agsXMPP.protocol.client.Message();
                                                MsgTexto.Type = agsXMPP.protocol.client.MessageType.chat;
                                                MsgTexto.To = usuariosJid[usuario.Value.Login];
                                                // Only this chat branch turns newlines into <br>
                                                // before sending.
                                                string nlbr = richTextBox1.Text.Replace("\n", "<br>");
                                                MsgTexto.Body = "MSG Global: " + nlbr;

                                                Conexao.Send(MsgTexto);

                                                string jidSalvar = Conexao.MyJID.Bare;
                                                if (usuariosJid.ContainsKey(Conexao.MyJID.Bare))
                                                {
                                                    jidSalvar = (string)usuariosJid[Conexao.MyJID.Bare];
                                                }

                                                String timeStamp = "[" + DateTime.Now.ToString("dd/MM/yyyy HH:mm") + "]";
                                                string textoformatar = timeStamp + jidSalvar + ": " + MsgTexto.Body;
                                                historico.salvarMensagem(textoformatar, MsgTexto.To.Bare, Conexao.MyJID.Bare);
                                            }

                                            
                                        }
                                    }
                                }
                                // After each item the bar is set to its maximum, whatever
                                // progressBarValue holds.
                                progressBar1.Value = progressBar1.Maximum;
                            
                            }
                            richTextBox1.Text = "";
                            MessageBox.Show(Textos.mensagemenviada, Textos.tituloaviso, MessageBoxButtons.OK, MessageBoxIcon.Exclamation); 
                            this.Close();
                        }
                    }
                    else
                    {
                        // Reached when send-to-all is unchecked and listBox1 is empty.
                        MessageBox.Show(Textos.nenhumusuarioselecionado, Textos.tituloaviso, MessageBoxButtons.OK, MessageBoxIcon.Exclamation); 
                    }
                }
                else
                {
                    // Empty text is rejected before any recipient is considered.
                    MessageBox.Show(Textos.mensagemembranco, Textos.tituloaviso, MessageBoxButtons.OK, MessageBoxIcon.Exclamation); 
                }
            }
            catch (Exception erro) {
                // Shows only the exception message; nothing is rolled back.
                MessageBox.Show("Error: " + erro.Message);
            }
        }

        /// <summary>
        /// Sends one headline message carrying an empty alert child element, using the current text
        /// box contents. Example: text "a\nb" gives body "MSG Alert: &lt;br&gt;a&lt;br&gt;b".
        /// Nothing is written to historico.
        /// </summary>
        public void enviarAlerta(string jidto)
        {
            agsXMPP.protocol.client.Message MsgTexto = new agsXMPP.protocol.client.Message();

            MsgTexto.Type = agsXMPP.protocol.client.MessageType.headline;
            // Explicit string to Jid conversion; callers that hold a Jid pass it through the
            // string conversion first.
            MsgTexto.To = (Jid) jidto;

            string nlbr = richTextBox1.Text.Replace("\n", "<br>");
            MsgTexto.Body = "MSG Alert: <br>" + nlbr;
            MsgTexto.From = this.Conexao.MyJID;
            // An empty element named alert in the alert protocol namespace marks the message as an
            // alert.
            MsgTexto.AddChild(new agsXMPP.Xml.Dom.Element("alert", "", "http://jabber.org/protocol/alert"));
            // The seed is the current millisecond (0 to 999), so two alerts created at the same
            // millisecond value get the same Id.
            Random rnd = new Random(DateTime.Now.Millisecond);
            MsgTexto.Id = rnd.Next().ToString();

            Conexao.Send(MsgTexto);

        }

        /// <summary>
        /// Send-to-all ignores the recipient list, so the pick controls are disabled while it is
        /// checked; unchecking re-enables them with listBox1's contents intact.
        /// </summary>
        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBox1.Checked)
            {
                this.tabControl1.Enabled = false;
                this.listBox1.Enabled = false;
            }
            else
            {
                this.tabControl1.Enabled = true;
                this.listBox1.Enabled = true;
            }
        }

        /// <summary>
        /// Closes without sending anything.
        /// </summary>
        private void button3_Click(object sender, EventArgs e)
        {
            this.Close();
        }  
    }
}
