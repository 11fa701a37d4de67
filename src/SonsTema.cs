namespace XMPPClienteRallevia
{
    /// <summary>
    /// Tema de som; gravado em Config pelo DataContractSerializer (não renomear os valores).
    /// </summary>
    public enum SonsTema
    {
        Blackberry,
        Tradicional,
        IPhone,
        ICQ,
        Message2,
        Message3,
        Message4
    }
}
