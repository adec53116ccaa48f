/*
 * A client that asks the launcher's feature-lock service over the shared named pipe whether a
 * named feature is locked.
 */
using System.Threading.Tasks;
using FeatureLockServiceProto;

namespace Zaltaria.Prodigi.ProdigiCommon.Service.Clients
{
    public interface IProdigiFeatureLockServiceClient
    {
        /// <summary>True while the program is not authorized to use the feature.</summary>
        Task<bool> IsFeatureLockedAsync(string feature);
    }

    public sealed class ProdigiFeatureLockServiceClient : IProdigiFeatureLockServiceClient
    {
        private readonly GrpcFeatureLockService.GrpcFeatureLockServiceClient _client = new(ProdigiGrpcChannel.Create());

        /// <summary>
        /// A null feature name is sent as an empty string, because protobuf string fields cannot
        /// hold null.
        /// </summary>
        public async Task<bool> IsFeatureLockedAsync(string feature) =>
            (await _client.IsFeatureLockedAsync(new FeatureRequest { Feature = feature ?? string.Empty })).Locked;
    }
}
