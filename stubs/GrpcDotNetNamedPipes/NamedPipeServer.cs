// Stand-in for GrpcDotNetNamedPipes, written from the program's calls: the server side. It listens on a
// named pipe, serves one call per connection and runs the handlers bound through ServiceBinder.
using System;
using System.Collections.Concurrent;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;

namespace GrpcDotNetNamedPipes
{
    public class NamedPipeServer : IDisposable
    {
        internal delegate Task Handler(byte[] request, PipeServerCallContext context, Func<byte[], Task> send);

        private readonly CancellationTokenSource _stop = new CancellationTokenSource();
        private readonly ConcurrentDictionary<PipeStream, bool> _pipes = new ConcurrentDictionary<PipeStream, bool>();
        internal readonly ConcurrentDictionary<string, Handler> Handlers = new ConcurrentDictionary<string, Handler>();
        private int _started;

        public NamedPipeServer(string pipeName)
        {
            PipeName = pipeName;
            ServiceBinder = new Binder(this);
        }

        private string PipeName { get; }

        /// <summary>Binder for the generated BindService methods; methods may be bound before or after Start.</summary>
        public ServiceBinderBase ServiceBinder { get; }

        public void Start()
        {
            if (_stop.IsCancellationRequested) throw new ObjectDisposedException(nameof(NamedPipeServer));
            if (Interlocked.Exchange(ref _started, 1) == 0) Task.Run(ListenAsync);
        }

        /// <summary>Stops listening and ends every open connection.</summary>
        public void Kill()
        {
            _stop.Cancel();
            foreach (var pipe in _pipes.Keys) Close(pipe);
        }

        public void Dispose() => Kill();

        private void Close(PipeStream pipe)
        {
            _pipes.TryRemove(pipe, out _);
            try { pipe.Dispose(); } catch (Exception) { }
        }

        private async Task ListenAsync()
        {
            while (!_stop.IsCancellationRequested)
            {
                NamedPipeServerStream pipe;
                try
                {
                    pipe = new NamedPipeServerStream(PipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                        PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                }
                catch (Exception) when (!_stop.IsCancellationRequested)
                {
                    await Task.Delay(100).ConfigureAwait(false); // e.g. all instances busy: try again
                    continue;
                }
                _pipes[pipe] = true;
                if (_stop.IsCancellationRequested) { Close(pipe); break; }
                try
                {
                    await pipe.WaitForConnectionAsync(_stop.Token).ConfigureAwait(false);
                }
                catch (Exception)
                {
                    Close(pipe);
                    continue;
                }
                _ = Task.Run(() => ServeAsync(pipe));
            }
        }

        private async Task ServeAsync(NamedPipeServerStream pipe)
        {
            var gate = new SemaphoreSlim(1);
            try
            {
                var frame = await Wire.ReadFrameAsync(pipe).ConfigureAwait(false);
                if (frame?.Kind != FrameKind.Request) return;
                var reader = Wire.Reader(frame.Value.Payload);
                var methodName = reader.ReadString();
                var deadline = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
                var headers = Wire.ReadMetadata(reader);
                var request = reader.ReadBytes(reader.ReadInt32());
                using (var callCancel = CancellationTokenSource.CreateLinkedTokenSource(_stop.Token))
                {
                    if (deadline != DateTime.MaxValue)
                        callCancel.CancelAfter(TimeSpan.FromMilliseconds(Math.Min(int.MaxValue, Math.Max(0, (deadline - DateTime.UtcNow).TotalMilliseconds))));
                    // The client sends nothing more: end of stream (or anything else) means it went away.
                    var clientGone = Task.Run(async () =>
                    {
                        try { await Wire.ReadFrameAsync(pipe).ConfigureAwait(false); } catch (Exception) { }
                        try { callCancel.Cancel(); } catch (ObjectDisposedException) { }
                    });
                    var context = new PipeServerCallContext(methodName, deadline, headers, callCancel.Token,
                        h => Wire.WriteFrameAsync(pipe, gate, FrameKind.Headers, Wire.Build(w => Wire.WriteMetadata(w, h))));
                    Status status;
                    Metadata trailers = context.ResponseTrailers;
                    try
                    {
                        if (!Handlers.TryGetValue(methodName, out var handler))
                            throw new RpcException(new Status(StatusCode.Unimplemented, "Method not found: " + methodName));
                        await handler(request, context, async m =>
                        {
                            try { await Wire.WriteFrameAsync(pipe, gate, FrameKind.Message, m).ConfigureAwait(false); }
                            catch (Exception) { callCancel.Cancel(); throw; } // the client went away
                        }).ConfigureAwait(false);
                        status = context.Status;
                    }
                    catch (RpcException e)
                    {
                        status = e.Status;
                        if (e.Trailers.Count > 0) trailers = e.Trailers;
                    }
                    catch (Exception e) when (callCancel.IsCancellationRequested)
                    {
                        status = DateTime.UtcNow >= deadline
                            ? new Status(StatusCode.DeadlineExceeded, "Deadline Exceeded")
                            : new Status(StatusCode.Cancelled, e.Message);
                    }
                    catch (Exception e)
                    {
                        status = new Status(StatusCode.Unknown, "Exception was thrown by handler. " + e.GetType().Name + ": " + e.Message, e);
                    }
                    await Wire.WriteFrameAsync(pipe, gate, FrameKind.Status, Wire.Build(w =>
                    {
                        w.Write((int)status.StatusCode);
                        w.Write(status.Detail ?? string.Empty);
                        Wire.WriteMetadata(w, trailers);
                    })).ConfigureAwait(false);
                    // Let the client read the status and close its end before this end closes.
                    await Task.WhenAny(clientGone, Task.Delay(5000)).ConfigureAwait(false);
                }
            }
            catch (Exception)
            {
                // The connection broke (client gone or server killed): nothing is left to tell.
            }
            finally
            {
                Close(pipe);
            }
        }

        private sealed class Binder(NamedPipeServer server) : ServiceBinderBase
        {
            public override void AddMethod<TRequest, TResponse>(Method<TRequest, TResponse> method, UnaryServerMethod<TRequest, TResponse> handler)
            {
                server.Handlers[method.FullName] = async (request, context, send) =>
                {
                    var response = await handler(method.RequestMarshaller.Deserializer(request), context).ConfigureAwait(false);
                    await send(method.ResponseMarshaller.Serializer(response)).ConfigureAwait(false);
                };
            }

            public override void AddMethod<TRequest, TResponse>(Method<TRequest, TResponse> method, ServerStreamingServerMethod<TRequest, TResponse> handler)
            {
                server.Handlers[method.FullName] = (request, context, send) => handler(method.RequestMarshaller.Deserializer(request),
                    new StreamWriter<TResponse>(m => send(method.ResponseMarshaller.Serializer(m)), context.CancellationToken), context);
            }
        }

        private sealed class StreamWriter<T>(Func<T, Task> send, CancellationToken cancel) : IServerStreamWriter<T>
        {
            public WriteOptions WriteOptions { get; set; }

            public Task WriteAsync(T message)
            {
                cancel.ThrowIfCancellationRequested();
                return send(message);
            }
        }
    }

    internal sealed class PipeServerCallContext(string method, DateTime deadline, Metadata requestHeaders, CancellationToken cancel,
        Func<Metadata, Task> writeHeaders) : ServerCallContext
    {
        private readonly Metadata _trailers = new Metadata();

        protected override string MethodCore => method;
        protected override string HostCore => ".";
        protected override string PeerCore => "pipe";
        protected override DateTime DeadlineCore => deadline;
        protected override Metadata RequestHeadersCore => requestHeaders;
        protected override CancellationToken CancellationTokenCore => cancel;
        protected override Metadata ResponseTrailersCore => _trailers;
        protected override Status StatusCore { get; set; } = Status.DefaultSuccess;
        protected override WriteOptions WriteOptionsCore { get; set; }
        protected override AuthContext AuthContextCore => new AuthContext(null, new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<AuthProperty>>());
        protected override ContextPropagationToken CreatePropagationTokenCore(ContextPropagationOptions options) => throw new NotSupportedException();
        protected override Task WriteResponseHeadersAsyncCore(Metadata responseHeaders) => writeHeaders(responseHeaders);
    }
}
