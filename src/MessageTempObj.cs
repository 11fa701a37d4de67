/*
 * Holds one chat message's fields in memory; readed starts at 0 and readed_at at null.
 */
using System.Linq;

namespace XMPPClienteRallevia
{
    class MessageTempObj
    {
        internal string id;
        internal string when;
        internal string body;
        internal string from;
        internal string to;
        internal int readed = 0;
        internal string readed_at = null;
    }
}
