using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using agsXMPP;
using agsXMPP.protocol.iq.roster;

namespace XMPPClienteRallevia
{
    /// <summary>
    /// Gerenciar usuários/grupos: põe o usuário escolhido num grupo do roster, ou o tira, pelo RosterManager.
    /// </summary>
    class JanelaAdministracao : Form
    {
        private XmppClientConnection conexao;
        private Dictionary<string, Jid> usuariosJid;
        private ListBox listBoxUsuarios = new ListBox();
        private TextBox textBoxGrupo = new TextBox();
        private Button buttonAdicionar = new Button();
        private Button buttonRemover = new Button();

        public JanelaAdministracao(Jid usuarioJid, XmppClientConnection conexao, Dictionary<string, Jid> usuariosJid)
        {
            this.conexao = conexao;
            this.usuariosJid = usuariosJid;

            Text = "Gerenciar usuários/grupos";
            ClientSize = new Size(360, 300);
            foreach (string u in usuariosJid.Keys)
                listBoxUsuarios.Items.Add(u);
            listBoxUsuarios.SetBounds(10, 10, 340, 200);
            textBoxGrupo.SetBounds(10, 220, 340, 24);
            buttonAdicionar.Text = "Adicionar ao grupo";
            buttonAdicionar.SetBounds(10, 254, 165, 30);
            buttonAdicionar.Click += (s, e) => alterarGrupo(textBoxGrupo.Text.Trim());
            buttonRemover.Text = "Remover do grupo";
            buttonRemover.SetBounds(185, 254, 165, 30);
            buttonRemover.Click += (s, e) => alterarGrupo("");
            Controls.AddRange(new Control[] { listBoxUsuarios, textBoxGrupo, buttonAdicionar, buttonRemover });
        }

        private void alterarGrupo(string grupo)
        {
            string usuario = listBoxUsuarios.SelectedItem as string;
            if (usuario == null)
            {
                MessageBox.Show(Textos.nenhumusuarioselecionado);
                return;
            }
            RosterManager rosterManager = new RosterManager(conexao);
            if (grupo == "")
                rosterManager.UpdateRosterItem(usuariosJid[usuario], usuario, "");
            else
                rosterManager.AddRosterItem(usuariosJid[usuario], usuario, grupo);
        }
    }
}
