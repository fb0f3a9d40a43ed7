// Part of the stand-in service: makes the pairing code the desktop product would print, in the
// form the client's Encryption.Decrypt reads (AES-256-CBC, key and IV from PasswordDeriveBytes,
// UTF-16 text of 7 space-separated fields, base64).
using System;
using System.Security.Cryptography;
using System.Text;

namespace LanteRex.MobileService
{
    public static class QrCode
    {
        private const string Password = "ENCRYPTION_PASSWORD_PLACEHOLDER";
        private const string Salt = "SALT_PLACEHOLDER";

        /// <summary>The code for a new pairing, generated at <paramref name="generated"/>.</summary>
        public static string Create(DateTime generated, string mobileUserId, string temporaryPassword, string userPoolId,
            string clientId, string identityPoolId, string apiGatewayUrl) =>
            Encrypt(string.Join(" ", new DateTimeOffset(generated.ToUniversalTime()).ToUnixTimeSeconds(),
                mobileUserId, temporaryPassword, userPoolId, clientId, identityPoolId, apiGatewayUrl));

        public static string Encrypt(string plainText)
        {
            var pdb = new PasswordDeriveBytes(Password, Encoding.UTF8.GetBytes(Salt));
            using var aes = Aes.Create();
            aes.Key = pdb.GetBytes(32);
            aes.IV = pdb.GetBytes(16);
            var data = Encoding.Unicode.GetBytes(plainText);
            return Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length));
        }
    }
}
