using System;
using System.Threading.Tasks;

namespace Zaltaria.Prodigi.Launcher.Service.Interfaces
{
    /// <summary>The launcher's gRPC host: the services on the named pipe and the event bus relay.</summary>
    public interface IGrpcStarterService : IDisposable
    {
        /// <summary>Binds the services (before returning), then subscribes to the event bus and starts relaying.</summary>
        Task Start();

        void UnsubscribeToRPCEventBus();
    }
}
