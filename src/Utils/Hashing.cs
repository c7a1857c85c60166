using System;
using System.Text;
using System.Security.Cryptography;

namespace HolodeckClient.Utils
{
    class Hashing
    {
        /// <summary>
        /// SHA256 algorithm implementation
        /// </summary>
        /// <param name="_text">The message to hash</param>
        /// <returns>Hashed message</returns>
        public static string SHA256(string _text)
        {
            // Null and empty input both yield an empty string rather than a digest, so callers
            // cannot tell these apart from each other.
            if (!String.IsNullOrEmpty(_text))
            {
                // Build a string of hexadecimal characters for each byte in the hash
                StringBuilder sb = new StringBuilder();

                using (SHA256 sha256 = System.Security.Cryptography.SHA256.Create())
                {
                    // The hash
                    byte[] result = sha256.ComputeHash(Encoding.UTF8.GetBytes(_text));
                    // Convert each byte to hexadecimal
                    foreach (byte b in result)
                    {
                        // Lowercase two-digit hex per byte, so the result is always 64 characters
                        // for non-empty input.
                        sb.Append(b.ToString("x2"));
                    }
                }
                return sb.ToString();
            }
            return "";
        }
    }
}
