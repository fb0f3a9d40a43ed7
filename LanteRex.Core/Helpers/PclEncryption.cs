/*
 * ToEncrypted writes a random 16-byte IV followed by the AES cipher text, as base64. FromEncrypted
 * splits that same layout back apart, so the two methods must change together. Both methods use
 * one key, derived once when the type loads.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace LanteRex.Core.Helpers
{
    /// <summary>
    /// Encrypts the stored credentials (AES-256-CBC, a fresh IV before the cipher text, base64).
    /// Blank or unreadable text decrypts to an empty string, so blank settings stay blank.
    /// </summary>
    public static class PclEncryption
    {
        /// <summary>
        /// PBKDF2 with 1000 iterations gives 32 bytes, an AES-256 key. Changing any argument here
        /// makes every stored value decrypt to an empty string.
        /// </summary>
        private static readonly byte[] Key = new Rfc2898DeriveBytes("LanteRex.Settings", Encoding.UTF8.GetBytes("LanteRex.Core.Helpers"), 1000).GetBytes(32);

        public static string ToEncrypted(this string plainText)
        {
            if (string.IsNullOrEmpty(plainText)) return string.Empty;

            using (var aes = Aes.Create())
            using (var output = new MemoryStream())
            {
                aes.Key = Key;
                // A new IV for each call, so the same text encrypts differently each time.
                aes.GenerateIV();
                // The IV goes first so that FromEncrypted can take it back from the first 16
                // bytes.
                output.Write(aes.IV, 0, aes.IV.Length);
                // Disposing the CryptoStream writes the final padded block, which is why ToArray
                // is called only after this block closes.
                using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    var bytes = Encoding.UTF8.GetBytes(plainText);
                    crypto.Write(bytes, 0, bytes.Length);
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }

        public static string FromEncrypted(this string cipherText)
        {
            if (string.IsNullOrEmpty(cipherText)) return string.Empty;

            try
            {
                var data = Convert.FromBase64String(cipherText);
                using (var aes = Aes.Create())
                {
                    aes.Key = Key;
                    // 16 bytes is the AES block size, and so the IV length.
                    aes.IV = data.Take(16).ToArray();
                    using (var decryptor = aes.CreateDecryptor())
                        return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 16, data.Length - 16));
                }
            }
            catch (Exception)
            {
                // Bad base64, data too short, or padding that fails under this key all end here.
                return string.Empty;
            }
        }
    }
}
