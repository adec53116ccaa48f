// Stand-in for GrpcDotNetNamedPipes, written from the program's calls: the server side. It listens on a
// named pipe, serves one call per connection and runs the handlers bound through ServiceBinder.
using System;
using System.Collections.Concurrent;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;

namespace GrpcDotNetNamedPipes;

public class NamedPipeServer(string pipeName)
{
    private delegate Task Handler(byte[] request, ServerCallContext context, Func<byte[], Task> send);

    private readonly CancellationTokenSource _stop = new();
    private readonly ConcurrentDictionary<string, Handler> _handlers = new();

    /// <summary>For the generated BindService methods, before or after Start.</summary>
    public ServiceBinderBase ServiceBinder => new Binder(_handlers);

    public void Start() => Task.Run(ListenAsync);

    /// <summary>Stops listening and ends every open connection.</summary>
    public void Kill() => _stop.Cancel();

    private async Task ListenAsync()
    {
        while (!_stop.IsCancellationRequested)
        {
            NamedPipeServerStream pipe = null;
            try
            {
                pipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                    PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                using (_stop.Token.Register(pipe.Dispose)) // Mono's wait ignores the token
                    await pipe.WaitForConnectionAsync(_stop.Token).ConfigureAwait(false);
                _ = Task.Run(() => ServeAsync(pipe));
            }
            catch (Exception)
            {
                pipe?.Dispose(); // killed, or e.g. all instances busy: try again
                await Task.Delay(100).ConfigureAwait(false);
            }
        }
    }

    private async Task ServeAsync(NamedPipeServerStream pipe)
    {
        using (pipe)
        using (_stop.Token.Register(pipe.Dispose))
        using (var callCancel = CancellationTokenSource.CreateLinkedTokenSource(_stop.Token))
        {
            try
            {
                var method = Encoding.UTF8.GetString((await Wire.ReadFrameAsync(pipe).ConfigureAwait(false)).Payload);
                var request = (await Wire.ReadFrameAsync(pipe).ConfigureAwait(false)).Payload;
                // The client sends nothing more: any end of this read means it went away.
                var clientGone = Task.Run(async () =>
                {
                    try { await Wire.ReadFrameAsync(pipe).ConfigureAwait(false); } catch (Exception) { }
                    try { callCancel.Cancel(); } catch (ObjectDisposedException) { }
                });
                var context = new PipeServerCallContext(method, callCancel.Token, () => Wire.WriteFrameAsync(pipe, FrameKind.Headers, new byte[0]));
                Status status;
                try
                {
                    if (!_handlers.TryGetValue(method, out var handler))
                        throw new RpcException(new Status(StatusCode.Unimplemented, "Method not found: " + method));
                    await handler(request, context, m => Wire.WriteFrameAsync(pipe, FrameKind.Message, m)).ConfigureAwait(false);
                    status = context.Status;
                }
                catch (RpcException e)
                {
                    status = e.Status;
                }
                catch (Exception e)
                {
                    status = new Status(StatusCode.Unknown, "Exception was thrown by handler. " + e.GetType().Name + ": " + e.Message, e);
                }
                var payload = Encoding.UTF8.GetBytes(" " + status.Detail);
                payload[0] = (byte)status.StatusCode; // in place of the space
                await Wire.WriteFrameAsync(pipe, FrameKind.Status, payload).ConfigureAwait(false);
                // Let the client read the status and close its end first.
                await Task.WhenAny(clientGone, Task.Delay(5000)).ConfigureAwait(false);
            }
            catch (Exception)
            {
                // The connection broke (client gone or server killed): nothing is left to tell.
            }
        }
    }

    /// <summary>
    /// Only unary and server-streaming methods are handled. The other AddMethod overloads fall back
    /// to ServiceBinderBase, which throws NotImplementedException, so binding a service that has
    /// client-streaming or duplex methods fails here. The GrpcDotNetNamedPipes server supports all
    /// four kinds.
    /// </summary>
    private sealed class Binder(ConcurrentDictionary<string, Handler> handlers) : ServiceBinderBase
    {
        public override void AddMethod<TRequest, TResponse>(Method<TRequest, TResponse> method, UnaryServerMethod<TRequest, TResponse> handler)
        {
            handlers[method.FullName] = async (request, context, send) =>
            {
                var response = await handler(method.RequestMarshaller.Deserialize()(request), context).ConfigureAwait(false);
                await send(method.ResponseMarshaller.Serialize(response)).ConfigureAwait(false);
            };
        }

        public override void AddMethod<TRequest, TResponse>(Method<TRequest, TResponse> method, ServerStreamingServerMethod<TRequest, TResponse> handler)
        {
            handlers[method.FullName] = (request, context, send) => handler(method.RequestMarshaller.Deserialize()(request),
                new StreamWriter<TResponse>(m => send(method.ResponseMarshaller.Serialize(m))), context);
        }
    }

    private sealed class StreamWriter<T>(Func<T, Task> send) : IServerStreamWriter<T>
    {
        public WriteOptions WriteOptions { get; set; }
        public Task WriteAsync(T message) => send(message);
    }
}

/// <summary>The call as the handlers see it: no headers, trailers or deadline cross the pipe.</summary>
internal sealed class PipeServerCallContext(string method, CancellationToken cancel, Func<Task> writeHeaders) : ServerCallContext
{
    protected override string MethodCore => method;
    protected override string HostCore => ".";
    protected override string PeerCore => "pipe";
    protected override DateTime DeadlineCore => DateTime.MaxValue;
    protected override Metadata RequestHeadersCore { get; } = new Metadata();
    protected override CancellationToken CancellationTokenCore => cancel;
    protected override Metadata ResponseTrailersCore { get; } = new Metadata();
    protected override Status StatusCore { get; set; } = Status.DefaultSuccess;
    protected override WriteOptions WriteOptionsCore { get; set; }
    protected override AuthContext AuthContextCore => null;
    protected override ContextPropagationToken CreatePropagationTokenCore(ContextPropagationOptions options) => throw new NotSupportedException();
    protected override Task WriteResponseHeadersAsyncCore(Metadata responseHeaders) => writeHeaders();
}
