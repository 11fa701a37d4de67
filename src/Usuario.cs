namespace XMPPClienteRallevia
{
    /// <summary>
    /// Um usuário da lista de contatos (ou o próprio usuário logado). Status: 0 desconectado,
    /// 1 disponível, 2 ocupado, 3 ausente; também é o índice da imagem na árvore.
    /// </summary>
    public class Usuario
    {
        public string Nome { get; set; }
        public string Login;
        public string Senha;
        public string Setor;
        public string Unidade;
        public string UnidadeTelefone;
        public string Resource;
        public string MensagemPessoal;
        public int Status;
        public int IdUsuario;
        public int IdUnidade;
        public bool AcessoRemoto;
        public bool ChamarAtencao;
        public bool JanelaFixa;
        public bool MensagemGlobal;
        public bool Transferencia;
    }
}
