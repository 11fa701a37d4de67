namespace XMPPClienteRallevia
{
    /// <summary>
    /// Tema visual da janela; gravado em Config pelo DataContractSerializer (não renomear os valores).
    /// </summary>
    public enum Temas
    {
        Tradicional,
        Estrelas2,
        Azul,
        Preto,
        Estrelas,
        Colorido,
        Vetores,
        Financeiro,
        Mundo,
        Analise,
        Bolsa,
        Vendas
    }
}
