using System;
using System.Text;

namespace Zaltaria.Prodigi.ProdigiCommon.Utils.SecretsHelpers
{
    public static class SecretsManager
    {
        /// <summary>Key of the trial's stored expiry date (a program constant, not a licence key).</summary>
        public const string TrialDateEncryptionKey = "Prodigi.Trial.ExpiryDate.v1";

        /// <summary>Key of the stored licence sign-in token (a program constant, not a licence key).</summary>
        public const string AuthTokenEncryptionKey = "Prodigi.Licence.AuthToken.v1";

        /// <summary>Base64 of the text's UTF-8 bytes.</summary>
        public static string EncodeString(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
    }
}
