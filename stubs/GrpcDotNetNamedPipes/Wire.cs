// Stand-in for GrpcDotNetNamedPipes, written from the program's calls: the frames sent over the pipe.
// A frame is one kind byte, a 4-byte length and the payload. One call per connection: the client sends
// Request, the server answers with Message (and Headers) frames and one Status frame.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;

namespace GrpcDotNetNamedPipes
{
    internal enum FrameKind : byte { Request = 1, Message = 2, Headers = 3, Status = 4 }

    internal static class Wire
    {
        public static async Task WriteFrameAsync(Stream stream, SemaphoreSlim gate, FrameKind kind, byte[] payload)
        {
            var buffer = new byte[5 + payload.Length];
            buffer[0] = (byte)kind;
            BitConverter.GetBytes(payload.Length).CopyTo(buffer, 1);
            payload.CopyTo(buffer, 5);
            await gate.WaitAsync().ConfigureAwait(false);
            try { await stream.WriteAsync(buffer, 0, buffer.Length).ConfigureAwait(false); }
            finally { gate.Release(); }
        }

        /// <summary>Reads the next frame; null when the other side closed the connection.</summary>
        public static async Task<(FrameKind Kind, byte[] Payload)?> ReadFrameAsync(Stream stream)
        {
            var header = await ReadExactlyAsync(stream, 5, true).ConfigureAwait(false);
            if (header == null) return null;
            return ((FrameKind)header[0], await ReadExactlyAsync(stream, BitConverter.ToInt32(header, 1), false).ConfigureAwait(false));
        }

        private static async Task<byte[]> ReadExactlyAsync(Stream stream, int count, bool endAllowed)
        {
            var buffer = new byte[count];
            for (var read = 0; read < count;)
            {
                var n = await stream.ReadAsync(buffer, read, count - read).ConfigureAwait(false);
                if (n <= 0) return read == 0 && endAllowed ? null : throw new IOException("The connection closed inside a frame.");
                read += n;
            }
            return buffer;
        }

        public static byte[] Build(Action<BinaryWriter> write)
        {
            var memory = new MemoryStream();
            using (var writer = new BinaryWriter(memory)) write(writer);
            return memory.ToArray();
        }

        public static BinaryReader Reader(byte[] payload) => new BinaryReader(new MemoryStream(payload));

        public static void WriteMetadata(BinaryWriter writer, Metadata metadata)
        {
            writer.Write(metadata?.Count ?? 0);
            foreach (var entry in metadata ?? new Metadata())
            {
                writer.Write(entry.Key);
                writer.Write(entry.IsBinary);
                if (entry.IsBinary) { writer.Write(entry.ValueBytes.Length); writer.Write(entry.ValueBytes); }
                else writer.Write(entry.Value);
            }
        }

        public static Metadata ReadMetadata(BinaryReader reader)
        {
            var metadata = new Metadata();
            for (var count = reader.ReadInt32(); count > 0; count--)
            {
                var key = reader.ReadString();
                if (reader.ReadBoolean()) metadata.Add(key, reader.ReadBytes(reader.ReadInt32()));
                else metadata.Add(key, reader.ReadString());
            }
            return metadata;
        }
    }
}
