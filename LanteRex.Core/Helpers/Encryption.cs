/*
 * Turns base64 text back into a string: it decodes the base64, derives a key and IV from a fixed
 * password and salt, decrypts the bytes with Rijndael in the private overload, then reads them as
 * UTF-16 text.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace LanteRex.Core.Helpers
{
    public class Encryption
    {
        private static readonly string Password = "ENCRYPTION_PASSWORD_PLACEHOLDER";

        /// <summary>
        /// Decrypts a base64 encoded string
        /// </summary>
        /// <param name="cipherText">Base64 encoded cipher text</param>
        /// <returns>The decrypted text</returns>
        public static string Decrypt(string cipherText)
        {
            byte[] cipherBytes = Convert.FromBase64String(cipherText);
            var pdb = new PasswordDeriveBytes(Password, Encoding.UTF8.GetBytes("SALT_PLACEHOLDER"));
            // C# evaluates arguments left to right, so the key takes the first 32 derived bytes
            // and the IV the next 16 from the same generator.
            var decryptedData = Decrypt(cipherBytes, pdb.GetBytes(32), pdb.GetBytes(16));
            return Encoding.Unicode.GetString(decryptedData);
        }

        /// <summary>
        /// Decrypt bytes by Rijndael
        /// </summary>
        private static byte[] Decrypt(byte[] cipherData, byte[] Key, byte[] IV)
        {
            using (MemoryStream ms = new MemoryStream())
            using (Rijndael alg = Rijndael.Create())
            {
                alg.Key = Key;
                alg.IV = IV;
                using (ICryptoTransform decryptor = alg.CreateDecryptor())
                using (CryptoStream cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Write))
                {
                    cs.Write(cipherData, 0, cipherData.Length);
                    // Closing flushes the final padded block into the memory stream, and ToArray
                    // still works on a closed MemoryStream.
                    cs.Close();
                }

                return ms.ToArray();
            }
        }
    }
}
