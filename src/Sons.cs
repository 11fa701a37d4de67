/*
 * Plays notification sounds held as embedded resources through SoundPlayer: a themed new-message
 * sound and a fixed attention sound. Each instance keeps the Config.Instance reference and reads
 * its Som flag on every call, so turning sound off in Config silences existing instances too. The
 * two NovaMensagem overloads map a theme to a resource the same way; one takes the theme as an
 * argument, the other uses the theme fixed at construction. Playback exceptions are caught so a
 * sound failure never reaches the caller.
 */
using System;
using System.Media;

namespace XMPPClienteRallevia
{
    class Sons
    {
        /// <summary>
        /// Kept so Som is read at play time rather than copied once.
        /// </summary>
        Config configuracoes;
        /// <summary>
        /// This default is always replaced in the constructors, by the theme given or else the one stored in Config.
        /// </summary>
        SonsTema TemadeSom = SonsTema.Blackberry;

        /// <summary>
        /// Uses the given theme and ignores the theme stored in Config.
        /// </summary>
        public Sons(SonsTema TemadeSom)
        {

            configuracoes = Config.Instance;
            this.TemadeSom = TemadeSom;
        }

        public Sons()
        {

            configuracoes = Config.Instance;
            // SonsTema is an enum, so this copies its value; a later change to the Config theme is
            // not seen by this instance.
            this.TemadeSom = configuracoes.TemadeSom;
        }

        /// <summary>
        /// Plays by the argument, not the instance theme: NovaMensagem(SonsTema.ICQ) plays
        /// icqmensagem even on an instance built with IPhone.
        /// </summary>
        public void NovaMensagem(SonsTema stema)
        {
            // Blackberry is the fallback for any value the switch doesn't list, such as an integer
            // cast to SonsTema.
            SoundPlayer lsom = new SoundPlayer(XMPPClienteRallevia.Properties.Resources.blackberry);

            switch (stema)
            {

                case SonsTema.Tradicional:
                    {
                        lsom = new SoundPlayer(XMPPClienteRallevia.Properties.Resources.mensagem);
                        break;
                    }
                case SonsTema.IPhone:
                    {
                        lsom = new SoundPlayer(XMPPClienteRallevia.Properties.Resources.iphone);
                        break;
                    }
                case SonsTema.ICQ:
                    {
                        lsom = new SoundPlayer(XMPPClienteRallevia.Properties.Resources.icqmensagem);
                        break;
                    }
                case SonsTema.Blackberry:
                    {
                        lsom = new SoundPlayer(XMPPClienteRallevia.Properties.Resources.blackberry);
                        break;
                    }
                case SonsTema.Message2:
                    {
                        lsom = new SoundPlayer(XMPPClienteRallevia.Properties.Resources.mensagem2);
                        break;
                    }

                case SonsTema.Message3:
                    {
                        lsom = new SoundPlayer(XMPPClienteRallevia.Properties.Resources.mensagem3);
                        break;
                    }

                case SonsTema.Message4:
                    {
                        lsom = new SoundPlayer(XMPPClienteRallevia.Properties.Resources.mensagem4);
                        break;
                    }
            }
            // The player is built before this check, so with Som off it is created and simply
            // never played.
            if (configuracoes.Som)
            {
                // The exception is discarded, so a failed sound is silent with no trace.
                try
                {
                    lsom.Play();
                }
                catch (Exception)
                {
                    
                }
            }
        }

        /// <summary>
        /// Not themed: the attention resource plays whatever TemadeSom holds.
        /// </summary>
        public void Attention()
        {

            SoundPlayer lsom = new SoundPlayer(XMPPClienteRallevia.Properties.Resources.attention);

            if (configuracoes.Som)
            {
                try
                {
                    lsom.Play();
                }
                catch (Exception ex)
                {
                    // Unlike NovaMensagem, the failure is written to the console, though still not
                    // rethrown.
                    Console.WriteLine(ex.Message);


                }
            }
    
        }

        /// <summary>
        /// Same mapping as the overload above but driven by the field set in the constructor; any
        /// new theme must be added to both switches.
        /// </summary>
        public void NovaMensagem()
        {
            SoundPlayer lsom = new SoundPlayer(XMPPClienteRallevia.Properties.Resources.blackberry);

            switch (TemadeSom)
            {

                case SonsTema.Tradicional:
                    {
                        lsom = new SoundPlayer(XMPPClienteRallevia.Properties.Resources.mensagem);
                        break;
                    }
                case SonsTema.IPhone:
                    {
                        lsom = new SoundPlayer(XMPPClienteRallevia.Properties.Resources.iphone);
                        break;
                    }
                case SonsTema.ICQ:
                    {
                        lsom = new SoundPlayer(XMPPClienteRallevia.Properties.Resources.icqmensagem);
                        break;
                    }
                case SonsTema.Blackberry:
                    {
                        lsom = new SoundPlayer(XMPPClienteRallevia.Properties.Resources.blackberry);
                        break;
                    }
                case SonsTema.Message2:
                    {
                        lsom = new SoundPlayer(XMPPClienteRallevia.Properties.Resources.mensagem2);
                        break;
                    }

                case SonsTema.Message3:
                    {
                        lsom = new SoundPlayer(XMPPClienteRallevia.Properties.Resources.mensagem3);
                        break;
                    }

                case SonsTema.Message4:
                    {
                        lsom = new SoundPlayer(XMPPClienteRallevia.Properties.Resources.mensagem4);
                        break;
                    }
            }
            // Som is checked here as well, so sound can be toggled between calls on the same
            // instance.
            if (configuracoes.Som)
            {
                try
                {
                    lsom.Play();
                }
                catch (Exception)
                {

                }
            }

        }
    }
}
