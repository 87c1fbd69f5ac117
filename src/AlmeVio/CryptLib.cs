using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace AlmeVio
{
    /// <summary>
    /// AES-256-CBC over a text, with a key of any length (its SHA-256) and an optional iv (its
    /// UTF-8 bytes, zero-padded to 16); the cipher text travels as Base64.
    /// </summary>
    public class CryptLib
    {
        public string PKencrypt(string plainText, string key, string iv)
        {
            using (Aes aes = Create(key, iv))
            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    byte[] data = Encoding.UTF8.GetBytes(plainText);
                    cs.Write(data, 0, data.Length);
                }
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        public string PKdecrypt(string cipherText, string key, string iv)
        {
            using (Aes aes = Create(key, iv))
            using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(cipherText)))
            using (CryptoStream cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Read))
            using (StreamReader sr = new StreamReader(cs, Encoding.UTF8))
            {
                return sr.ReadToEnd();
            }
        }

        private static Aes Create(string key, string iv)
        {
            Aes aes = Aes.Create();
            using (SHA256 sha = SHA256.Create())
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
            byte[] ivBytes = new byte[16];
            byte[] given = Encoding.UTF8.GetBytes(iv ?? string.Empty);
            Array.Copy(given, ivBytes, Math.Min(given.Length, ivBytes.Length));
            aes.IV = ivBytes;
            return aes;
        }
    }
}
