// Stand-in for the maker's Chukeh library (not to be had): reversible ciphers with a key of the
// stand-in's own, and the licence server, which always refuses.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Chukeh.Security
{
    static class Cipher
    {
        const string KEY = "Chukeh.Stand-in";

        static Aes Create(string Key)
        {
            Aes Aes = Aes.Create();
            using (SHA256 Sha = SHA256.Create())
            {
                byte[] Hash = Sha.ComputeHash(Encoding.UTF8.GetBytes(Key ?? KEY));
                Aes.Key = Hash;
                Aes.IV = new byte[16];
                Array.Copy(Hash, Aes.IV, 16);
            }
            return Aes;
        }

        public static byte[] Encrypt(string Text, string Key)
        {
            using (Aes Aes = Create(Key))
            {
                byte[] Plain = Encoding.UTF8.GetBytes(Text ?? string.Empty);
                return Aes.CreateEncryptor().TransformFinalBlock(Plain, 0, Plain.Length);
            }
        }

        public static string Decrypt(byte[] Data, string Key)
        {
            using (Aes Aes = Create(Key))
            {
                return Encoding.UTF8.GetString(Aes.CreateDecryptor().TransformFinalBlock(Data, 0, Data.Length));
            }
        }
    }

    /// <summary>URL-safe reversible cipher (tickets, ReturnUrl, form tokens).</summary>
    public class MD5
    {
        public static string Encrypt(string Text) { return Encrypt(Text, null); }

        public static string Encrypt(string Text, string Key)
        {
            return Convert.ToBase64String(Cipher.Encrypt(Text, Key)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        public static string Decrypt(string Text) { return Decrypt(Text, null); }

        public static string Decrypt(string Text, string Key)
        {
            try
            {
                string Data = Text.Trim().Replace('-', '+').Replace('_', '/');
                return Cipher.Decrypt(Convert.FromBase64String(Data.PadRight(Data.Length + (4 - Data.Length % 4) % 4, '=')), Key);
            }
            catch
            {
                return string.Empty;
            }
        }
    }

    /// <summary>Reversible cipher for stored passwords.</summary>
    public class DES
    {
        public static string Encrypt(string Text) { return Encrypt(Text, null); }

        public static string Encrypt(string Text, string Key)
        {
            return Convert.ToBase64String(Cipher.Encrypt(Text, Key));
        }

        public static string Decrypt(string Text) { return Decrypt(Text, null); }

        public static string Decrypt(string Text, string Key)
        {
            try
            {
                return Cipher.Decrypt(Convert.FromBase64String(Text), Key);
            }
            catch
            {
                return string.Empty;
            }
        }
    }

    /// <summary>A licence as the licence server gives it.</summary>
    public class Accredit
    {
        public int State;
        public DateTime Expiration;
        public bool Image;
        public bool Sound;
        public bool Video;
        public bool Document;
        public bool Soft;
        public bool Client;
        public int Users;
        public int Files;
    }

    /// <summary>The licence server. It cannot be had, so it refuses every serial.</summary>
    public class Serial
    {
        public static Accredit SerialId(string SerialId)
        {
            throw new InvalidOperationException("许可服务器不可用");
        }
    }
}
