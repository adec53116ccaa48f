using System.Threading.Tasks;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using SettingsServiceProto;
using Zaltaria.Prodigi.Common.Models.Persistances;
using Zaltaria.Prodigi.ProdigiCommon.Data;

namespace Prodigi.Grpc.Service.Services
{
    /// <summary>Stores the settings of every application in the program's database.</summary>
    public sealed class SettingService : GrpcSettingService.GrpcSettingServiceBase
    {
        public override async Task<SettingValue> GetSetting(SettingKey request, ServerCallContext context)
        {
            using var dataContext = new DataContext();
            Setting setting = await dataContext.Settings.FindAsync(request.Key);
            return setting == null ? new SettingValue() : new SettingValue { Found = true, Value = setting.Value ?? string.Empty };
        }

        public override async Task<Empty> SetSetting(SettingEntry request, ServerCallContext context)
        {
            await StoreAsync(request.Key, request.Value);
            return new Empty();
        }

        /// <summary>Stores the value under the key; a null value removes the setting.</summary>
        internal static async Task StoreAsync(string key, string? value)
        {
            using var dataContext = new DataContext();
            Setting setting = await dataContext.Settings.FindAsync(key);
            if (value == null)
            {
                if (setting != null)
                {
                    dataContext.Settings.Remove(setting);
                }
            }
            else if (setting == null)
            {
                dataContext.Settings.Add(new Setting { Key = key, Value = value });
            }
            else
            {
                setting.Value = value;
            }
            await dataContext.SaveChangesAsync();
        }

        internal static async Task<string?> ReadAsync(string key)
        {
            using var dataContext = new DataContext();
            return (await dataContext.Settings.FindAsync(key))?.Value;
        }
    }
}
