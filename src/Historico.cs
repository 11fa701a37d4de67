using System;
using System.IO;

namespace XMPPClienteRallevia
{
    /// <summary>Histórico local: uma linha por mensagem em Personal\ChatSeguro Historicos\&lt;usuario&gt; - &lt;contato&gt;.txt.</summary>
    class Historico
    {
        public void salvarMensagem(string textoFormatado, string contato, string usuario)
        {
            try
            {
                string pasta = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\ChatSeguro Historicos";
                Directory.CreateDirectory(pasta);
                File.AppendAllText(pasta + "\\" + usuario + " - " + contato + ".txt", textoFormatado + Environment.NewLine);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }
}
