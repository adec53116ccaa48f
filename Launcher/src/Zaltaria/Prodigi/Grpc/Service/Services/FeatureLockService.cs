using System.Threading.Tasks;
using FeatureLockServiceProto;
using Grpc.Core;
using Prism.Events;
using Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplications;

namespace Zaltaria.Prodigi.Grpc.Service.Services
{
    /// <summary>
    /// Locks every feature until the launcher's authorization (licence or trial) succeeds, as the
    /// launcher's own last IsLauncherAuthorizedEvent told; one that came over the bus (with a sender) is not taken.
    /// </summary>
    public sealed class FeatureLockService : GrpcFeatureLockService.GrpcFeatureLockServiceBase
    {
        private volatile bool _isAuthorized;

        public FeatureLockService(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<IsLauncherAuthorizedEvent>().Subscribe(payload =>
            {
                if (payload?.SenderId == null)
                {
                    _isAuthorized = payload?.GetPayload<bool>() == true;
                }
            }, ThreadOption.PublisherThread, true);
        }

        public override Task<FeatureLockReply> IsFeatureLocked(FeatureRequest request, ServerCallContext context) =>
            Task.FromResult(new FeatureLockReply { Locked = !_isAuthorized });
    }
}
