using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Solvira.PatientManager
{
    /// <summary>
    /// Encrypts and decrypts the settings and data files: AES with the key held here, a random IV
    /// written before the cipher text, the whole written as Base64 text.
    /// </summary>
    public static class Encryption
    {
        private static readonly byte[] _key = Encoding.UTF8.GetBytes("SolviraGPv3-Settings-AES256-Key!");

        /// <summary>
        /// Plain text to Base64 cipher text. Each call draws a new IV, so the same text gives another cipher text.
        /// </summary>
        public static string Encrypt(string text)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = _key;
                byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV);
                return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
            }
        }

        /// <summary>
        /// Base64 cipher text to plain text. Text that is not Base64, or not encrypted with this key, throws.
        /// </summary>
        public static string Decrypt(string text)
        {
            byte[] data = Convert.FromBase64String(text);
            using (Aes aes = Aes.Create())
            {
                aes.Key = _key;
                return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16)));
            }
        }
    }
}
