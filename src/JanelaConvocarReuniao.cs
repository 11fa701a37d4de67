using System.Windows.Forms;

namespace XMPPClienteRallevia
{
    class JanelaConvocarReuniao : Form
    {
        public JanelaConvocarReuniao()
        {
            Text = "Convocar uma reunião";
        }
    }
}
