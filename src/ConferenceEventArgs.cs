using System;

namespace XMPPClienteRallevia
{
    public class ConferenceRemovedEventArgs : EventArgs
    {
        public string conferenceJid;
    }

    public class ConferenceNameAddedEventArgs : EventArgs
    {
        public string conferenceJid;
        public string conferenceName;
    }
}
