using System;
using System.Security.Cryptography;
using System.Text;

namespace Global
{
    /// <summary>
    /// AES string cipher with a key of its own. EncryptToUrl gives URL-safe Base64, which
    /// DecryptFromUrl reads back (an empty string, as an unset key reads, gives ""); Decrypt reads
    /// plain Base64.
    /// </summary>
    public class SimplerAES
    {
        static readonly byte[] Key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("Global.SimplerAES key"));
        static readonly byte[] Vector = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes("Global.SimplerAES vector"));

        static Aes Create()
        {
            Aes aes = Aes.Create();
            aes.Key = Key;
            aes.IV = Vector;
            return aes;
        }

        public string EncryptToUrl(string text)
        {
            byte[] plain = Encoding.UTF8.GetBytes(text);
            using (Aes aes = Create())
            using (ICryptoTransform t = aes.CreateEncryptor())
            {
                return Convert.ToBase64String(t.TransformFinalBlock(plain, 0, plain.Length)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            }
        }

        public string DecryptFromUrl(string encrypted)
        {
            if (encrypted == "") return "";
            string s = encrypted.Replace('-', '+').Replace('_', '/');
            return Decrypt(s.PadRight(s.Length + (4 - s.Length % 4) % 4, '='));
        }

        public string Decrypt(string encrypted)
        {
            byte[] cipher = Convert.FromBase64String(encrypted);
            using (Aes aes = Create())
            using (ICryptoTransform t = aes.CreateDecryptor())
            {
                return Encoding.UTF8.GetString(t.TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }
    }
}
