/*
 * Reads and writes string settings through the launcher's setting service over the shared named
 * pipe.
 */
using System.Threading.Tasks;
using SettingsServiceProto;

namespace Zaltaria.Prodigi.ProdigiCommon.Service.Clients
{
    public interface IProdigiSettingServiceClient
    {
        /// <summary>The stored value of the setting, or null when it was never stored.</summary>
        Task<string?> GetSettingAsync(string key);

        Task SetSettingAsync(string key, string value);
    }

    public sealed class ProdigiSettingServiceClient : IProdigiSettingServiceClient
    {
        private readonly GrpcSettingService.GrpcSettingServiceClient _client = new(ProdigiGrpcChannel.Create());

        public async Task<string?> GetSettingAsync(string key)
        {
            SettingValue reply = await _client.GetSettingAsync(new SettingKey { Key = key });
            // Found separates a stored empty string from a key that was never stored, which comes
            // back as null.
            return reply.Found ? reply.Value : null;
        }

        /// <summary>
        /// A null value is stored as an empty string, so reading it back gives "" rather than null.
        /// </summary>
        public async Task SetSettingAsync(string key, string value) =>
            await _client.SetSettingAsync(new SettingEntry { Key = key, Value = value ?? string.Empty });
    }
}
