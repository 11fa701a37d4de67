/*
 * Draws square avatar bitmaps that show a contact's two-letter initials in white on a background
 * colour picked from the presence status. The constructor renders a 32-pixel version and then a
 * 16-pixel version; both renderers take initials the same way and get the background hex from
 * getCor.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace XMPPClienteRallevia
{
    class Avatar
    {
         public Bitmap avatar
        {
            get;set;
        }

         public Bitmap avatarSmall
         {
             get;
             set;
         }
        public enum Status { xa, online, away, dnd };

            public Avatar(string name, Status status)
            {
                avatar = GenerateRectangleAvatar(name,status);
                avatarSmall = GenerateRectangleAvatarSmall(name, status);
            }

        public Bitmap GenerateRectangleAvatar(string name, Status status)
        {
            try
            {
                string[] names = name.Split(' ');
                {
                    // Initials start as the first two characters of the whole name and become the
                    // first letters of the first two words when both words are non-empty: "ana
                    // maria souza" gives "AM", while "joao" and "joao " (which splits into "joao"
                    // and "") give "JO". A one-character name makes name[1] throw, and the catch
                    // below then returns null.
                    string initials = string.Format("{0}{1}", name[0], name[1]).ToUpper();
                    if (names.Length >= 2 && names[0].Length > 0 && names[1].Length > 0)
                    {
                        initials = string.Format("{0}{1}", names[0][0], names[1][0]).ToUpper();
                    }

                    Bitmap avatar = new Bitmap(32, 32);


                    StringFormat format = new StringFormat();
                    format.Alignment = StringAlignment.Center;
                    format.LineAlignment = StringAlignment.Center;

                    Font font = new Font("Arial", 16, FontStyle.Bold, GraphicsUnit.Pixel);

                    Graphics graph = Graphics.FromImage(avatar);
                    // ColorConverter parses "#" plus the six-digit hex string into the Color that
                    // fills the whole bitmap before the text is drawn.
                    graph.Clear((Color)(new ColorConverter()).ConvertFromString("#"+getCor(status)));
                    graph.SmoothingMode = SmoothingMode.AntiAlias;
                    graph.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                    graph.DrawString(initials, font, Brushes.WhiteSmoke, new RectangleF(0, 0, 32, 32), format);
                    graph.Flush();
                    // The Graphics, Font and StringFormat are released here, but the returned
                    // bitmap stays undisposed and belongs to the caller.
                    graph.Dispose(); font.Dispose(); format.Dispose();

                    return avatar;
                }
            
            }
            catch (Exception e)
            {
               // The error is only written to the console, so the caller gets null instead of the
               // large avatar.
               Console.WriteLine(e.Message);
            }
            return null;

        }

        public Bitmap GenerateRectangleAvatarSmall(string name, Status status)
        {
            string[] names = name.Split(' ');
            // Uses the same initials rule without a try block, so a name shorter than two
            // characters throws out of this method and the constructor.
            string initials = string.Format("{0}{1}", name[0], name[1]).ToUpper();
            if (names.Length >= 2 && names[0].Length > 0 && names[1].Length > 0)
            {
                initials = string.Format("{0}{1}", names[0][0], names[1][0]).ToUpper();
            }

            Bitmap avatar = new Bitmap(16, 16);


            StringFormat format = new StringFormat();
            format.Alignment = StringAlignment.Center;
            format.LineAlignment = StringAlignment.Center;

            Font font = new Font("Arial", 10, FontStyle.Bold, GraphicsUnit.Pixel);

            Graphics graph = Graphics.FromImage(avatar);
            graph.Clear((Color)(new ColorConverter()).ConvertFromString("#"+ getCor(status)));
            graph.SmoothingMode = SmoothingMode.AntiAlias;
            graph.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
            graph.DrawString(initials, font, Brushes.WhiteSmoke, new RectangleF(0, 0, 16, 16), format);
            graph.Flush();
            graph.Dispose(); font.Dispose(); format.Dispose();

            return avatar;
        }


        private string getCor(Status status)
        {
            // White is kept only for a value outside the four declared Status members, such as a
            // cast integer.
            string cor = "FFFFFF";
            switch (status)
            {
                case Status.online:
                    cor = "00b54a";
                    break;
                case Status.dnd:
                    cor = "FF0000";
                    break;
                case Status.away:
                    cor = "0000FF";
                    break;
                case Status.xa:
                    cor = "FFCCE5";
                    break;
            }
            return cor;
        }
    }
}
