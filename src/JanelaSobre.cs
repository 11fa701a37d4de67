using System.Drawing;
using System.Windows.Forms;

namespace XMPPClienteRallevia
{
    class JanelaSobre : Form
    {
        public JanelaSobre()
        {
            Text = "Sobre";
            ClientSize = new Size(300, 100);
            Label label = new Label();
            label.Text = Application.ProductName + "\nVersão " + JanelaPrincipal.OwnVersion;
            label.TextAlign = ContentAlignment.MiddleCenter;
            label.Dock = DockStyle.Fill;
            Controls.Add(label);
        }
    }
}
