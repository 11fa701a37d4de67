using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using agsXMPP;

namespace XMPPClienteRallevia
{
    /// <summary>
    /// Envia uma mensagem rápida (assunto e texto) a um contato escolhido, pelo MensagemRapidaPacket.
    /// </summary>
    class JanelaMensagensRapidas : Form
    {
        private XmppClientConnection conexao;
        private Dictionary<string, Jid> usuariosJid;
        private Dictionary<string, Usuario> usuarios;
        private ComboBox comboBoxContato = new ComboBox();
        private TextBox textBoxAssunto = new TextBox();
        private TextBox textBoxMensagem = new TextBox();
        private Button buttonEnviar = new Button();

        public JanelaMensagensRapidas(XmppClientConnection conexao, Dictionary<string, Jid> usuariosJid, Dictionary<string, Usuario> usuarios)
        {
            this.conexao = conexao;
            this.usuariosJid = usuariosJid;
            this.usuarios = usuarios;

            Text = "Mensagens rápidas";
            ClientSize = new Size(360, 300);
            comboBoxContato.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxContato.DisplayMember = "Nome";
            foreach (KeyValuePair<string, Usuario> u in usuarios)
            {
                if (usuariosJid.ContainsKey(u.Key))
                    comboBoxContato.Items.Add(u.Value);
            }
            comboBoxContato.SetBounds(10, 10, 340, 24);
            textBoxAssunto.SetBounds(10, 44, 340, 24);
            textBoxMensagem.Multiline = true;
            textBoxMensagem.SetBounds(10, 78, 340, 170);
            buttonEnviar.Text = Textos.Enviar;
            buttonEnviar.SetBounds(260, 258, 90, 30);
            buttonEnviar.Click += buttonEnviar_Click;
            Controls.AddRange(new Control[] { comboBoxContato, textBoxAssunto, textBoxMensagem, buttonEnviar });
        }

        private void buttonEnviar_Click(object sender, EventArgs e)
        {
            Usuario contato = comboBoxContato.SelectedItem as Usuario;
            if (contato == null)
            {
                MessageBox.Show(Textos.nenhumusuarioselecionado);
                return;
            }
            if (textBoxMensagem.Text.Trim() == "")
            {
                MessageBox.Show(Textos.mensagemembranco);
                return;
            }
            new MensagemRapida.MensagemRapida(conexao, usuariosJid[contato.Login], contato, textBoxMensagem.Text, textBoxAssunto.Text);
            Close();
        }
    }
}
