using System.Threading.Tasks;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using SettingsServiceProto;
using Zaltaria.Prodigi.Common.Models.Persistances;
using Zaltaria.Prodigi.ProdigiCommon.Data;

namespace Zaltaria.Prodigi.Grpc.Service.Services
{
    /// <summary>Stores the settings of every application in the program's database.</summary>
    public sealed class SettingService : GrpcSettingService.GrpcSettingServiceBase
    {
        public override async Task<SettingValue> GetSetting(SettingKey request, ServerCallContext context)
        {
            RefuseLicenceToken(request.Key);
            string? value = await ReadAsync(request.Key);
            return value == null ? new SettingValue() : new SettingValue { Found = true, Value = value };
        }

        public override async Task<Empty> SetSetting(SettingEntry request, ServerCallContext context)
        {
            RefuseLicenceToken(request.Key);
            await StoreAsync(request.Key, request.Value);
            return new Empty();
        }

        /// <summary>The licence token is the launcher's own: pipe clients neither read nor write it.</summary>
        private static void RefuseLicenceToken(string key)
        {
            if (key == LicenseAuthService.AUTH_TOKEN_SETTING)
            {
                throw new RpcException(new Status(StatusCode.PermissionDenied, "The licence token is not a shared setting"));
            }
        }

        /// <summary>Stores the value under the key; a null value removes the setting.</summary>
        /// <remarks>EF Core's asynchronous calls fail under Mono, so the work is done synchronously.</remarks>
        internal static Task StoreAsync(string key, string? value)
        {
            using var dataContext = new DataContext();
            Setting setting = dataContext.Settings.Find(key);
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
            dataContext.SaveChanges();
            return Task.CompletedTask;
        }

        internal static Task<string?> ReadAsync(string key)
        {
            using var dataContext = new DataContext();
            return Task.FromResult(dataContext.Settings.Find(key)?.Value);
        }
    }
}
