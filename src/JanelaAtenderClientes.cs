using System.Windows.Forms;

namespace XMPPClienteRallevia
{
    class JanelaAtenderClientes : Form
    {
        public JanelaAtenderClientes()
        {
            Text = "Atender clientes online";
        }
    }
}
