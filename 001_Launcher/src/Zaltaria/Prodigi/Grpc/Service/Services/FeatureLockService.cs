using System.Threading.Tasks;
using FeatureLockServiceProto;
using Grpc.Core;
using Prism.Events;
using Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplications;

namespace Zaltaria.Prodigi.Grpc.Service.Services
{
    /// <summary>
    /// Locks every feature until the launcher's authorization (licence or trial) succeeds, as the last
    /// IsLauncherAuthorizedEvent told.
    /// </summary>
    public sealed class FeatureLockService : GrpcFeatureLockService.GrpcFeatureLockServiceBase
    {
        private volatile bool _isAuthorized;

        public FeatureLockService(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<IsLauncherAuthorizedEvent>().Subscribe(payload => _isAuthorized = payload?.GetPayload<bool>() == true, ThreadOption.PublisherThread, true);
        }

        public override Task<FeatureLockReply> IsFeatureLocked(FeatureRequest request, ServerCallContext context) =>
            Task.FromResult(new FeatureLockReply { Locked = !_isAuthorized });
    }
}
