using System.Text;

namespace XMPPClienteRallevia
{
    class Funcoes
    {
        /// <summary>
        /// Corrige um texto UTF-8 que foi lido como Latin-1 ("Administra\u00c3\u00a7\u00c3\u00a3o" vira "Administração").
        /// Um texto que já está correto, ou null, volta como está.
        /// </summary>
        public string utf8map(string texto)
        {
            if (texto == null)
                return null;
            foreach (char c in texto)
            {
                if (c > 0xFF)
                    return texto;
            }
            try
            {
                byte[] bytes = Encoding.GetEncoding(28591).GetBytes(texto);
                return new UTF8Encoding(false, true).GetString(bytes);
            }
            catch (DecoderFallbackException)
            {
                return texto;
            }
        }
    }
}
