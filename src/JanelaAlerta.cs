using System;
using System.Drawing;
using System.Windows.Forms;

namespace XMPPClienteRallevia
{
    /// <summary>Mostra o texto de um alerta recebido até o usuário fechar a janela.</summary>
    class JanelaAlerta : Form
    {
        private TextBox textBoxAlerta;
        private Button buttonFechar;

        public JanelaAlerta(string textoAlerta)
        {
            Text = Textos.tituloaviso;
            ClientSize = new Size(400, 220);
            StartPosition = FormStartPosition.CenterScreen;
            TopMost = true;
            textBoxAlerta = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill, Text = textoAlerta };
            buttonFechar = new Button { Text = Textos.fechar, Dock = DockStyle.Bottom, Height = 30 };
            buttonFechar.Click += (s, e) => Close();
            Controls.Add(textBoxAlerta);
            Controls.Add(buttonFechar);
            AcceptButton = buttonFechar;
            ActiveControl = buttonFechar;
            Show();
        }
    }
}
