using System;
using System.Drawing;
using System.Windows.Forms;

namespace XMPPClienteRallevia
{
    /// <summary>
    /// Aviso mostrado antes de um envio global. Marcando a opção, Config.ignorarAvisoMensagemGlobal
    /// é gravado ao fechar e o aviso não volta.
    /// </summary>
    class JanelaMensagemRapidaAtencao : Form
    {
        private Label labelAviso;
        private CheckBox checkBoxIgnorar;
        private Button buttonOk;

        public JanelaMensagemRapidaAtencao()
        {
            Text = Textos.tituloaviso;
            ClientSize = new Size(420, 150);
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            labelAviso = new Label { Location = new Point(12, 12), Size = new Size(396, 60),
                Text = "Atenção: você está enviando uma mensagem para vários usuários ao mesmo tempo. Use o envio global somente para avisos importantes." };
            checkBoxIgnorar = new CheckBox { Location = new Point(12, 78), Size = new Size(396, 24),
                Text = string.Format(Textos.ignoraravisomensagemglobal, "Você") };
            buttonOk = new Button { Location = new Point(333, 112), Size = new Size(75, 25), Text = "OK" };
            buttonOk.Click += (s, e) => Close();
            Controls.Add(labelAviso);
            Controls.Add(checkBoxIgnorar);
            Controls.Add(buttonOk);
            AcceptButton = buttonOk;
            FormClosed += (s, e) =>
            {
                if (checkBoxIgnorar.Checked)
                {
                    Config.Instance.ignorarAvisoMensagemGlobal = true;
                    Config.Instance.SaveToFile();
                }
            };
        }
    }
}
