// Stand-in for GrpcDotNetNamedPipes, written from the program's calls: the client side. A CallInvoker
// that opens one pipe connection per call (unary and server streaming calls).
using System;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;

namespace GrpcDotNetNamedPipes;

/// <summary>Client channel; serverName "." is this machine.</summary>
public class NamedPipeChannel(string serverName, string pipeName) : CallInvoker
{
    public override AsyncUnaryCall<TResponse> AsyncUnaryCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options, TRequest request)
    {
        var call = Start(method, options, request);
        // In this stub the trailers are always an empty Metadata and the headers task resolves to
        // an empty one too, whereas GrpcDotNetNamedPipes passes on the metadata the server sends.
        return new AsyncUnaryCall<TResponse>(call.UnaryAsync(), call.Headers.Task, call.GetStatus, () => new Metadata(), call.Cancel);
    }

    public override AsyncServerStreamingCall<TResponse> AsyncServerStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options, TRequest request)
    {
        var call = Start(method, options, request);
        return new AsyncServerStreamingCall<TResponse>(call, call.Headers.Task, call.GetStatus, () => new Metadata(), call.Cancel);
    }

    private ClientCall<TResponse> Start<TRequest, TResponse>(Method<TRequest, TResponse> method, CallOptions options, TRequest request) =>
        new ClientCall<TResponse>(new NamedPipeClientStream(serverName, pipeName, PipeDirection.InOut, PipeOptions.Asynchronous),
            method.FullName, options, method.RequestMarshaller.Serialize(request), method.ResponseMarshaller.Deserialize());

    /// <summary>
    /// Blocking unary calls throw NotSupportedException in this stub, unlike GrpcDotNetNamedPipes,
    /// which serves them.
    /// </summary>
    public override TResponse BlockingUnaryCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options, TRequest request)
        => throw new NotSupportedException();

    /// <summary>
    /// Client streaming calls throw here, though GrpcDotNetNamedPipes supports them.
    /// </summary>
    public override AsyncClientStreamingCall<TRequest, TResponse> AsyncClientStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options)
        => throw new NotSupportedException();

    /// <summary>
    /// Duplex streaming calls likewise throw here, though the library supports them.
    /// </summary>
    public override AsyncDuplexStreamingCall<TRequest, TResponse> AsyncDuplexStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options)
        => throw new NotSupportedException();
}

/// <summary>One call and its response stream; cancelling or the deadline closes the pipe (ends reads, tells the server).</summary>
internal sealed class ClientCall<T> : IAsyncStreamReader<T>
{
    public readonly TaskCompletionSource<Metadata> Headers = new();
    private readonly NamedPipeClientStream _pipe;
    private readonly Func<byte[], T> _deserialize;
    private readonly CancellationTokenSource _deadline = new();
    private readonly Task _sent;
    private volatile bool _cancelled, _connected;
    private Status? _status;

    public ClientCall(NamedPipeClientStream pipe, string methodName, CallOptions options, byte[] request, Func<byte[], T> deserialize)
    {
        _pipe = pipe;
        _deserialize = deserialize;
        if (options.Deadline is DateTime deadline && deadline != DateTime.MaxValue)
            _deadline.CancelAfter((int)Math.Min(int.MaxValue, Math.Max(0, (deadline.ToUniversalTime() - DateTime.UtcNow).TotalMilliseconds)));
        options.CancellationToken.Register(Cancel);
        _deadline.Token.Register(Close);
        _sent = Task.Run(() => SendAsync(methodName, request));
    }

    public T Current { get; private set; }

    private async Task SendAsync(string methodName, byte[] request)
    {
        try
        {
            // Waits up to a second (or the deadline) for a listening server, else Unavailable.
            await _pipe.ConnectAsync(1000, _deadline.Token).ConfigureAwait(false);
            _connected = true;
            await Wire.WriteFrameAsync(_pipe, FrameKind.Request, Encoding.UTF8.GetBytes(methodName)).ConfigureAwait(false);
            await Wire.WriteFrameAsync(_pipe, FrameKind.Message, request).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            throw Fail(e);
        }
    }

    /// <summary>False once the call ended with status OK; throws RpcException for any other status.</summary>
    public async Task<bool> MoveNext(CancellationToken cancellationToken)
    {
        using (cancellationToken.Register(Cancel))
        {
            await _sent.ConfigureAwait(false);
            while (!_status.HasValue)
            {
                (FrameKind Kind, byte[] Payload) frame;
                try { frame = await Wire.ReadFrameAsync(_pipe).ConfigureAwait(false); }
                catch (Exception e) { throw Fail(e); }
                if (frame.Kind == FrameKind.Headers) Headers.TrySetResult(new Metadata());
                else if (frame.Kind == FrameKind.Status) Finish(new Status((StatusCode)frame.Payload[0], Encoding.UTF8.GetString(frame.Payload, 1, frame.Payload.Length - 1)));
                else
                {
                    Current = _deserialize(frame.Payload);
                    return true;
                }
            }
            if (_status.Value.StatusCode != StatusCode.OK) throw new RpcException(_status.Value);
            return false;
        }
    }

    public async Task<T> UnaryAsync()
    {
        if (!await MoveNext(CancellationToken.None).ConfigureAwait(false)) throw new RpcException(new Status(StatusCode.Internal, "No response message."));
        var response = Current;
        await MoveNext(CancellationToken.None).ConfigureAwait(false); // the status
        return response;
    }

    /// <summary>Ends the call (the first status wins) and closes the connection.</summary>
    private RpcException Finish(Status status)
    {
        lock (Headers)
        {
            if (!_status.HasValue) _status = status;
        }
        Headers.TrySetResult(new Metadata());
        Close();
        return new RpcException(_status.Value);
    }

    /// <summary>The call broke: cancelled, past its deadline once connected, else the server is unavailable.</summary>
    private RpcException Fail(Exception e) => Finish(
        _cancelled ? new Status(StatusCode.Cancelled, "Cancelled")
        : _connected && _deadline.IsCancellationRequested ? new Status(StatusCode.DeadlineExceeded, "Deadline Exceeded")
        : new Status(StatusCode.Unavailable, "The pipe is unavailable: " + e.Message));

    public void Cancel()
    {
        _cancelled = true;
        Close();
    }

    private void Close()
    {
        try { _pipe.Dispose(); } catch (Exception) { }
    }

    public Status GetStatus() => _status ?? throw new InvalidOperationException("The call has not finished yet.");
}
