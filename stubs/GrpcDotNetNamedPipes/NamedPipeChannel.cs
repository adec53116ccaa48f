// Stand-in for GrpcDotNetNamedPipes, written from the program's calls: the client side. A CallInvoker
// that opens one pipe connection per call (unary and server streaming calls).
using System;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;

namespace GrpcDotNetNamedPipes
{
    /// <summary>Client channel; serverName "." is this machine.</summary>
    public class NamedPipeChannel(string serverName, string pipeName) : CallInvoker
    {
        /// <summary>How long a call waits for a listening server before failing with Unavailable.</summary>
        internal const int ConnectTimeoutMilliseconds = 1000;

        internal string ServerName => serverName;
        internal string PipeName => pipeName;

        public override TResponse BlockingUnaryCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options, TRequest request)
        {
            using (var call = AsyncUnaryCall(method, host, options, request))
                return call.ResponseAsync.GetAwaiter().GetResult();
        }

        public override AsyncUnaryCall<TResponse> AsyncUnaryCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options, TRequest request)
        {
            var call = new ClientCall(this, method.FullName, options, method.RequestMarshaller.Serializer(request));
            return new AsyncUnaryCall<TResponse>(call.UnaryAsync(method.ResponseMarshaller.Deserializer), call.HeadersAsync,
                call.GetStatus, call.GetTrailers, call.Dispose);
        }

        public override AsyncServerStreamingCall<TResponse> AsyncServerStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options, TRequest request)
        {
            var call = new ClientCall(this, method.FullName, options, method.RequestMarshaller.Serializer(request));
            return new AsyncServerStreamingCall<TResponse>(new StreamReader<TResponse>(call, method.ResponseMarshaller.Deserializer),
                call.HeadersAsync, call.GetStatus, call.GetTrailers, call.Dispose);
        }

        public override AsyncClientStreamingCall<TRequest, TResponse> AsyncClientStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options)
            => throw new NotSupportedException();

        public override AsyncDuplexStreamingCall<TRequest, TResponse> AsyncDuplexStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options)
            => throw new NotSupportedException();

        private sealed class StreamReader<T>(ClientCall call, Func<byte[], T> deserialize) : IAsyncStreamReader<T>
        {
            public T Current { get; private set; }

            public async Task<bool> MoveNext(CancellationToken cancellationToken)
            {
                using (cancellationToken.Register(() => call.Abort(StatusCode.Cancelled)))
                {
                    var message = await call.NextMessageAsync().ConfigureAwait(false);
                    if (message == null) return false;
                    Current = deserialize(message);
                    return true;
                }
            }
        }
    }

    /// <summary>One call: its connection, the frames read from it and its final status.</summary>
    internal sealed class ClientCall : IDisposable
    {
        private readonly NamedPipeClientStream _pipe;
        private readonly CancellationTokenSource _cancel;
        private readonly CallOptions _options;
        private readonly TaskCompletionSource<Metadata> _headers = new TaskCompletionSource<Metadata>();
        private readonly Task _connected;
        private readonly SemaphoreSlim _gate = new SemaphoreSlim(1);
        private StatusCode? _abortCode;
        private Status? _status;
        private Metadata _trailers;

        public ClientCall(NamedPipeChannel channel, string methodName, CallOptions options, byte[] request)
        {
            _options = options;
            _pipe = new NamedPipeClientStream(channel.ServerName, channel.PipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
            _cancel = CancellationTokenSource.CreateLinkedTokenSource(options.CancellationToken);
            var deadline = options.Deadline ?? DateTime.MaxValue;
            if (deadline != DateTime.MaxValue) _cancel.CancelAfter(Remaining(deadline));
            _cancel.Token.Register(() => Abort(options.CancellationToken.IsCancellationRequested ? StatusCode.Cancelled : StatusCode.DeadlineExceeded));
            var payload = Wire.Build(w =>
            {
                w.Write(methodName);
                w.Write(deadline == DateTime.MaxValue ? DateTime.MaxValue.Ticks : deadline.ToUniversalTime().Ticks);
                Wire.WriteMetadata(w, options.Headers);
                w.Write(request.Length);
                w.Write(request);
            });
            _connected = Task.Run(() => ConnectAsync(Math.Min(NamedPipeChannel.ConnectTimeoutMilliseconds, Remaining(deadline)), payload));
        }

        private static int Remaining(DateTime deadline) => deadline == DateTime.MaxValue ? int.MaxValue
            : (int)Math.Min(int.MaxValue, Math.Max(0, (deadline.ToUniversalTime() - DateTime.UtcNow).TotalMilliseconds));

        public Task<Metadata> HeadersAsync => _headers.Task;

        private async Task ConnectAsync(int timeout, byte[] payload)
        {
            try
            {
                await _pipe.ConnectAsync(timeout, _cancel.Token).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // A missing server shows as a timeout (or the deadline cutting the wait short).
                throw Finish(_options.CancellationToken.IsCancellationRequested || _abortCode == StatusCode.Cancelled
                    ? new Status(StatusCode.Cancelled, "Cancelled")
                    : new Status(StatusCode.Unavailable, "Failed to connect to pipe " + e.Message), new Metadata());
            }
            try
            {
                await Wire.WriteFrameAsync(_pipe, _gate, FrameKind.Request, payload).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                throw Broken(e);
            }
        }

        /// <summary>Next response message; null once the call ended with status OK; throws RpcException otherwise.</summary>
        public async Task<byte[]> NextMessageAsync()
        {
            await _connected.ConfigureAwait(false);
            if (_status.HasValue) return End();
            while (true)
            {
                (FrameKind Kind, byte[] Payload)? frame;
                try { frame = await Wire.ReadFrameAsync(_pipe).ConfigureAwait(false); }
                catch (Exception e) { throw Broken(e); }
                if (frame == null) throw Broken(null);
                var (kind, payload) = frame.Value;
                if (kind == FrameKind.Message) return payload;
                var reader = Wire.Reader(payload);
                if (kind == FrameKind.Headers) _headers.TrySetResult(Wire.ReadMetadata(reader));
                else if (kind == FrameKind.Status)
                {
                    Finish(new Status((StatusCode)reader.ReadInt32(), reader.ReadString()), Wire.ReadMetadata(reader));
                    return End();
                }
            }
        }

        private byte[] End()
        {
            var status = _status.Value;
            if (status.StatusCode != StatusCode.OK) throw new RpcException(status, _trailers);
            return null;
        }

        public async Task<TResponse> UnaryAsync<TResponse>(Func<byte[], TResponse> deserialize)
        {
            var message = await NextMessageAsync().ConfigureAwait(false);
            if (message == null) throw new RpcException((_status = new Status(StatusCode.Internal, "No response message.")).Value, _trailers);
            if (await NextMessageAsync().ConfigureAwait(false) != null)
                throw Finish(new Status(StatusCode.Internal, "More than one response message."), new Metadata());
            return deserialize(message);
        }

        /// <summary>Ends the call (the first status wins) and closes the connection.</summary>
        private RpcException Finish(Status status, Metadata trailers)
        {
            lock (_headers)
            {
                if (!_status.HasValue)
                {
                    _status = status;
                    _trailers = trailers ?? new Metadata();
                }
            }
            _headers.TrySetResult(new Metadata());
            try { _pipe.Dispose(); } catch (Exception) { }
            return new RpcException(_status.Value, _trailers);
        }

        private RpcException Broken(Exception e) => Finish(_abortCode.HasValue
            ? new Status(_abortCode.Value, _abortCode == StatusCode.Cancelled ? "Cancelled" : "Deadline Exceeded")
            : new Status(StatusCode.Unavailable, "The pipe connection was lost." + (e == null ? "" : " " + e.Message)), new Metadata());

        /// <summary>Cancels the call: closing the pipe ends pending reads and tells the server.</summary>
        public void Abort(StatusCode code)
        {
            lock (_headers)
            {
                if (_status.HasValue || _abortCode.HasValue) return;
                _abortCode = code;
            }
            try { _pipe.Dispose(); } catch (Exception) { }
        }

        public Status GetStatus() => _status ?? throw new InvalidOperationException("The call has not finished yet.");
        public Metadata GetTrailers() => _trailers ?? throw new InvalidOperationException("The call has not finished yet.");

        public void Dispose()
        {
            Abort(StatusCode.Cancelled);
            _cancel.Dispose();
        }
    }
}
