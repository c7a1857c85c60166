/*
 * Encrypts bytes with an AES-256 key derived from a password and a fresh random salt. The result
 * is text laid out as salt, IV and ciphertext in URL-safe base64. Decrypt splits that layout using
 * the 16-byte salt size and the AES block size, derives the same key and returns the plaintext
 * read as UTF-8. A round trip therefore only restores input that was UTF-8 encoded text.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SharedClasses.Utils
{
    /// <summary>
    /// Password-based AES encryption whose text form is URL-safe base64 (no '+', '/' or '='), so it can travel in a
    /// link and through the clipboard.
    /// </summary>
    public static class EncryptionService
    {
        private const int SaltSize = 16;
        private const int Iterations = 10000;

        public static string Encrypt(byte[] clearBytes, string password)
        {
            // A new salt and IV on each call give different text for the same password and data.
            byte[] salt = new byte[SaltSize];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
            }

            using (Aes aes = CreateAes(password, salt))
            using (MemoryStream output = new MemoryStream())
            {
                aes.GenerateIV();
                output.Write(salt, 0, salt.Length);
                output.Write(aes.IV, 0, aes.IV.Length);
                using (CryptoStream crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    crypto.Write(clearBytes, 0, clearBytes.Length);
                }
                // The '=' padding dropped here is restored in Decrypt from the text's length.
                return Convert.ToBase64String(output.ToArray()).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            }
        }

        /// <summary>
        /// Reverses Encrypt. Throws on text that is not valid or was made with another password.
        /// </summary>
        public static string Decrypt(string encoded, string password)
        {
            string base64 = encoded.Replace('-', '+').Replace('_', '/');
            // Pads to a multiple of four: a 22-character text gets (4 - 22 % 4) % 4 = 2 '=' signs,
            // and a 24-character one gets none.
            base64 = base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '=');
            byte[] data = Convert.FromBase64String(base64);

            byte[] salt = new byte[SaltSize];
            Array.Copy(data, 0, salt, 0, SaltSize);

            using (Aes aes = CreateAes(password, salt))
            {
                // BlockSize is in bits, so 128 gives the 16 IV bytes that Encrypt wrote after the
                // salt.
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, SaltSize, iv, 0, iv.Length);
                aes.IV = iv;

                int offset = SaltSize + iv.Length;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    byte[] clear = decryptor.TransformFinalBlock(data, offset, data.Length - offset);
                    return Encoding.UTF8.GetString(clear);
                }
            }
        }

        private static Aes CreateAes(string password, byte[] salt)
        {
            Aes aes = Aes.Create();
            using (Rfc2898DeriveBytes keyBytes = new Rfc2898DeriveBytes(password, salt, Iterations))
            {
                // 32 bytes make a 256-bit key. Encrypt and Decrypt reach the same key only with
                // the same password and salt.
                aes.Key = keyBytes.GetBytes(32);
            }
            return aes;
        }
    }
}
