using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Zaltaria.Prodigi.Common.Helpers
{
    /// <summary>
    /// AES (CBC, PKCS7) of texts: the key text is hashed to a 256-bit key; the result is base64 of a random IV
    /// followed by the cipher text.
    /// </summary>
    public static class CryptographyHelper
    {
        public static string AesEncrypt(string key, string plainText)
        {
            using Aes aes = CreateAes(key);
            aes.GenerateIV();
            using var output = new MemoryStream();
            output.Write(aes.IV, 0, aes.IV.Length);
            using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
            {
                byte[] data = Encoding.UTF8.GetBytes(plainText);
                crypto.Write(data, 0, data.Length);
            }

            return Convert.ToBase64String(output.ToArray());
        }

        /// <summary>Throws (FormatException, CryptographicException) when the text is no cipher text of this key.</summary>
        public static string AesDecrypt(string key, string cipherText)
        {
            byte[] data = Convert.FromBase64String(cipherText);
            using Aes aes = CreateAes(key);
            int ivLength = aes.BlockSize / 8;
            if (data.Length <= ivLength)
            {
                throw new CryptographicException("Cipher text too short");
            }

            var iv = new byte[ivLength];
            Array.Copy(data, iv, ivLength);
            aes.IV = iv;
            using ICryptoTransform decryptor = aes.CreateDecryptor();
            byte[] plain = decryptor.TransformFinalBlock(data, ivLength, data.Length - ivLength);
            return Encoding.UTF8.GetString(plain);
        }

        private static Aes CreateAes(string key)
        {
            Aes aes = Aes.Create();
            using SHA256 sha = SHA256.Create();
            aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            return aes;
        }
    }
}
