// Stand-in for Simple MAPI (the mail client's MAPI32.DLL): SendMailDirect writes the message to
// the outbox folder %APPDATA%\FindAlike\Outbox instead of handing it to a mail client.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Global
{
    public class MAPI
    {
        readonly List<string> recipients = new List<string>();

        public static string Outbox => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "FindAlike", "Outbox");

        public bool AddRecipientTo(string email) { recipients.Add(email); return true; }

        public int SendMailDirect(string strSubject, string strBody)
        {
            Directory.CreateDirectory(Outbox);
            File.WriteAllText(Path.Combine(Outbox, DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".eml"),
                "To: " + string.Join(", ", recipients) + "\r\nSubject: " + strSubject + "\r\n\r\n" + strBody);
            return 0;
        }
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public class MapiMessage
    {
    }
}
