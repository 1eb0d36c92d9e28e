using System.IO.Pipelines;

namespace DesktopClient.Tests.Ipc;

/// <summary>
/// Two connected in-memory duplex streams: what one end writes, the other reads.
/// </summary>
internal static class MemoryStreams
{
    public static (Stream, Stream) CreatePair()
    {
        var aToB = new Pipe();
        var bToA = new Pipe();

        return (new Duplex(bToA.Reader.AsStream(), aToB.Writer.AsStream()),
            new Duplex(aToB.Reader.AsStream(), bToA.Writer.AsStream()));
    }

    private sealed class Duplex(Stream reader, Stream writer) : Stream
    {
        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public override int Read(byte[] buffer, int offset, int count) => reader.Read(buffer, offset, count);
        public override ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken ct = default) => reader.ReadAsync(buffer, ct);
        public override void Write(byte[] buffer, int offset, int count) => writer.Write(buffer, offset, count);
        public override ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken ct = default) => writer.WriteAsync(buffer, ct);
        public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken ct) => writer.WriteAsync(buffer, offset, count, ct);
        public override void Flush() => writer.Flush();
        public override Task FlushAsync(CancellationToken ct) => writer.FlushAsync(ct);
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            reader.Dispose();
            writer.Dispose();
        }
    }
}
