// Stand-in for GrpcDotNetNamedPipes, written from the program's calls: messages to bytes and back through
// the marshallers' contextual (de)serializers (for protobuf: buffer writer, payload sequence), sent in frames
// (kind byte, 4-byte length, payload). Per connection the client sends Request (method name) and Message;
// the server answers Headers, Messages and Status (code byte, detail).
using System;
using System.Buffers;
using System.IO;
using System.Threading.Tasks;
using Grpc.Core;

namespace GrpcDotNetNamedPipes;

internal static class Marshalling
{
    public static byte[] Serialize<T>(this Marshaller<T> marshaller, T message)
    {
        var context = new Serialization();
        marshaller.ContextualSerializer(message, context);
        return context.Payload;
    }

    public static Func<byte[], T> Deserialize<T>(this Marshaller<T> marshaller) =>
        payload => marshaller.ContextualDeserializer(new Deserialization(payload));

    private sealed class Serialization : SerializationContext, IBufferWriter<byte>
    {
        private byte[] _buffer = new byte[256];
        private int _written;
        public byte[] Payload;

        public override void Complete() => Payload = _buffer.AsSpan(0, _written).ToArray();
        public override IBufferWriter<byte> GetBufferWriter() => this;

        public void Advance(int count) => _written += count;
        public Span<byte> GetSpan(int sizeHint = 0) => GetMemory(sizeHint).Span;

        public Memory<byte> GetMemory(int sizeHint = 0)
        {
            if (_buffer.Length - _written < Math.Max(sizeHint, 1))
                Array.Resize(ref _buffer, Math.Max(_buffer.Length * 2, _written + Math.Max(sizeHint, 1)));
            return _buffer.AsMemory(_written);
        }
    }

    private sealed class Deserialization(byte[] payload) : DeserializationContext
    {
        public override int PayloadLength => payload.Length;
        public override ReadOnlySequence<byte> PayloadAsReadOnlySequence() => new ReadOnlySequence<byte>(payload);
    }
}

internal enum FrameKind : byte { Request, Message, Headers, Status }

internal static class Wire
{
    public static Task WriteFrameAsync(Stream stream, FrameKind kind, byte[] payload)
    {
        var buffer = new byte[5 + payload.Length];
        buffer[0] = (byte)kind;
        BitConverter.GetBytes(payload.Length).CopyTo(buffer, 1);
        payload.CopyTo(buffer, 5);
        return stream.WriteAsync(buffer, 0, buffer.Length);
    }

    /// <summary>Throws IOException once the other side closed.</summary>
    public static async Task<(FrameKind Kind, byte[] Payload)> ReadFrameAsync(Stream stream)
    {
        var header = await ReadExactlyAsync(stream, 5).ConfigureAwait(false);
        return ((FrameKind)header[0], await ReadExactlyAsync(stream, BitConverter.ToInt32(header, 1)).ConfigureAwait(false));
    }

    private static async Task<byte[]> ReadExactlyAsync(Stream stream, int count)
    {
        var buffer = new byte[count];
        for (var read = 0; read < count;)
        {
            var n = await stream.ReadAsync(buffer, read, count - read).ConfigureAwait(false);
            if (n <= 0) throw new IOException("The connection was closed.");
            read += n;
        }
        return buffer;
    }
}
