using System;
using System.Threading.Tasks;
using Grpc.Core;
using GrpcDotNetNamedPipes;
using Zaltaria.Prodigi.ProdigiCommon.Constants;

namespace Zaltaria.Prodigi.ProdigiCommon.Service.Clients
{
    /// <summary>A client of one of the launcher's gRPC services that can tell whether the service answers.</summary>
    public interface IProdigiGrpcServiceClient
    {
        /// <summary>Makes a call that must end before the deadline; throws RpcException when the service does not answer.</summary>
        Task IsAliveAsync(DateTime deadline);
    }

    internal static class ProdigiGrpcChannel
    {
        /// <summary>Every client talks to the launcher over the shared named pipe of this machine.</summary>
        public static CallInvoker Create() => new NamedPipeChannel(".", ProdigiConstants.PIPE_CHANNEL_NAME);
    }
}
