using System;
using System.Drawing;
using System.Windows.Forms;
using agsXMPP;
using agsXMPP.protocol.client;
using agsXMPP.protocol.iq.vcard;

namespace XMPPClienteRallevia
{
    /// <summary>Mostra o vCard de um contato, pedido ao servidor quando a janela abre.</summary>
    class JanelaInformacoes : Form
    {
        private readonly XmppClientConnection conexao;
        private readonly Jid jid;
        private readonly TextBox nome, unidade, setor, telefone, celular, endereco, cidade, estado, cep, pais;
        private readonly TableLayoutPanel tabela = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = 2, Padding = new Padding(8) };

        public JanelaInformacoes(XmppClientConnection conexao, Jid jid)
        {
            this.conexao = conexao;
            this.jid = jid;
            Text = string.Format(Textos.informacoesde, jid.Bare);
            ClientSize = new Size(360, 300);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            tabela.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 80));
            tabela.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            nome = Campo(Textos.Nome);
            unidade = Campo(Textos.Unidade);
            setor = Campo(Textos.Setor);
            telefone = Campo(Textos.Telefone);
            celular = Campo(Textos.Celular);
            endereco = Campo(Textos.Endereço);
            cidade = Campo(Textos.Cidade);
            estado = Campo(Textos.Estado);
            cep = Campo(Textos.CEP);
            pais = Campo(Textos.País);
            Controls.Add(tabela);
        }

        private TextBox Campo(string rotulo)
        {
            TextBox t = new TextBox { ReadOnly = true, Dock = DockStyle.Fill };
            tabela.Controls.Add(new Label { Text = rotulo, AutoSize = true, Anchor = AnchorStyles.Left });
            tabela.Controls.Add(t);
            return t;
        }

        // O pedido sai só com a janela criada, para que a resposta possa voltar a ela por BeginInvoke.
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            conexao.IqGrabber.SendIq(new VcardIq(IqType.get, new Jid(jid.Bare)), VcardResult, null);
        }

        private void VcardResult(object sender, IQ iq, object data)
        {
            if (InvokeRequired)
            {
                if (!IsDisposed) BeginInvoke(new IqCB(VcardResult), sender, iq, data);
                return;
            }
            Vcard vc = iq.Type == IqType.result ? iq.Vcard : null;
            if (vc == null) return;
            if (vc.Fullname != null) Text = string.Format(Textos.informacoesde, vc.Fullname);
            nome.Text = vc.Fullname;
            if (vc.Organization != null)
            {
                unidade.Text = vc.Organization.Name;
                setor.Text = vc.Organization.Unit;
            }
            foreach (Telephone tel in vc.GetTelephones())
            {
                if (tel.Cell) celular.Text = tel.Number;
                else telefone.Text = tel.Number;
            }
            Address adr = vc.Address;
            if (adr != null)
            {
                endereco.Text = adr.Street;
                cidade.Text = adr.Locality;
                estado.Text = adr.Region;
                cep.Text = adr.PostalCode;
                pais.Text = adr.Country;
            }
        }
    }
}
