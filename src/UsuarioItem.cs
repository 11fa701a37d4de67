/*
 * Describes a user entry with its name, Jid and three type flags; ToString returns Nome, so list
 * controls display the name.
 */
namespace XMPPClienteRallevia
{
    public class UsuarioItem
    {
        public UsuarioItem(string Nome)
        {
            this.Nome = Nome;
        }

        public string Nome { get; set; }

        public agsXMPP.Jid jid { get; set; }
        public bool TipoUsuario { get; set; }
        public bool TipoSetor { get; set; }
        public bool TipoUnidade { get; set; }
        public override string ToString() { return Nome; }
    }
}
