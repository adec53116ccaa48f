using System;
using System.Threading.Tasks;
using Grpc.Core;
using Zaltaria.Prodigi.ProdigiCommon.Service.Clients;
using Zaltaria.Prodigi.ProdigiCommon.Utils;

namespace Zaltaria.Prodigi.ProdigiCommon.Helpers
{
    public static class GrpcHelper
    {
        /// <summary>How long the service has to answer before it counts as not alive.</summary>
        public static readonly TimeSpan AliveDeadline = TimeSpan.FromSeconds(3);

        /// <summary>True when the client's service answers a call within a short deadline.</summary>
        public static async Task<bool> IsGrpcServiceAlive(IProdigiGrpcServiceClient client)
        {
            try
            {
                await client.IsAliveAsync(DateTime.UtcNow.Add(AliveDeadline));
                return true;
            }
            catch (RpcException e)
            {
                NLogger.Warn($"{client.GetType().Name} is not alive: {e.Status.StatusCode}", e);
                return false;
            }
        }
    }
}
