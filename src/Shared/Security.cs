using System;
using System.Security.Cryptography;
using System.Text;

namespace Bralerio.Shared
{
    /// <summary>
    /// AES-256 with a key derived from the key string and a fixed IV, so the same text always
    /// gives the same Base64 result and stored rows can be found by their encrypted value.
    /// </summary>
    public class Security
    {
        public string Encrypt256(string key, string text)
        {
            using (Aes aes = CreateAes(key))
            {
                byte[] plain = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        /// <summary>
        /// Returns null where the text is not Base64 or does not decrypt with the key.
        /// </summary>
        public string Decrypt256(string key, string text)
        {
            try
            {
                using (Aes aes = CreateAes(key))
                {
                    byte[] cipher = Convert.FromBase64String(text);
                    return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(cipher, 0, cipher.Length));
                }
            }
            catch (FormatException)
            {
                return null;
            }
            catch (CryptographicException)
            {
                return null;
            }
        }

        private static Aes CreateAes(string key)
        {
            Aes aes = Aes.Create();
            aes.KeySize = 256;
            using (SHA256 sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
            }
            aes.IV = new byte[16];
            return aes;
        }
    }
}
