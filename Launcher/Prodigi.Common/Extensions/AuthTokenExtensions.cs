/*
 * Serializes a licence-server auth token to JSON text with Newtonsoft.Json's default settings.
 */
using Newtonsoft.Json;
using Zaltaria.Prodigi.ProdigiCommon.DataContracts.Tenduke.Auth;

namespace Zaltaria.Prodigi.ProdigiCommon.Extensions
{
    public static class AuthTokenExtensions
    {
        public static string SerializeAuthToken(this AuthTokenDto authToken) => JsonConvert.SerializeObject(authToken);
    }
}
