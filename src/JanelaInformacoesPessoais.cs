using agsXMPP;

namespace XMPPClienteRallevia
{
    /// <summary>As informações do próprio usuário: o vCard da sua conta.</summary>
    class JanelaInformacoesPessoais : JanelaInformacoes
    {
        public JanelaInformacoesPessoais(XmppClientConnection conexao, Jid jid) : base(conexao, jid)
        {
        }
    }
}
