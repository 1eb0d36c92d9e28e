/*
 * Frames a text payload as the metadata frame followed by a second frame: a 4-byte length and that
 * many UTF-8 bytes. ServiceCaller and ServiceManager use it for JSON-encoded call results.
 */
using System.Text;

namespace DesktopClient.Ipc.Common.Streams;

public class StringStream : Stream
{
    /// <summary>
    /// Shared by every read on this instance, so one instance must not read concurrently.
    /// </summary>
    private readonly byte[] _buffer = new byte[4096];

    public StringStream(System.IO.Stream stream) : base(stream)
    {
    }

    public override async Task<IMessage?> ReadAsync(CancellationToken ct)
    {
        var metadata = await ReadMetadataAsync(ct);
        if (metadata == null) return null;

        // Null when the stream ends right after the metadata.
        var message = await ReadBlockAsync();

        return new StringMessage
        {
            Message = message,
            Metadata = metadata
        };
    }

    private async Task<string?> ReadBlockAsync()
    {
        await using var memoryStream = new MemoryStream();

        // Read data size
        var bytesRead = await _stream.ReadAsync(_buffer.AsMemory(0, 4));
        if (bytesRead == 0)
        {
            return null;
        }

        if (bytesRead != 4)
        {
            throw new ArgumentException("Incomplete data size.");
        }

        var dataLength = BitConverter.ToInt32(_buffer, 0);

        // Read data
        while (dataLength > 0)
        {
            bytesRead = await _stream.ReadAsync(_buffer.AsMemory(0, Math.Min(_buffer.Length, dataLength)));
            if (bytesRead == 0)
            {
                throw new ArgumentException("Incomplete data size.");
            }

            dataLength -= bytesRead;
            await memoryStream.WriteAsync(_buffer.AsMemory(0, bytesRead)).ConfigureAwait(false);
        }

        // Decodes only the bytes written, up to Position, not the whole internal buffer.
        return Encoding.UTF8.GetString(memoryStream.GetBuffer(), 0, (int)memoryStream.Position);
    }

    public override async Task WriteAsync(object message, Dictionary<string, object> metadata,
        CancellationToken ct = default)
    {
        await WriteMetadataAsync(metadata, ct);

        var utf8Bytes = Encoding.UTF8.GetBytes((string)message);
        await _stream.WriteAsync(BitConverter.GetBytes(utf8Bytes.Length), ct).ConfigureAwait(false);
        await _stream.WriteAsync(utf8Bytes, ct).ConfigureAwait(false);

        // Flushes so both frames are pushed to the pipe before the writer goes on to close it.
        await _stream.FlushAsync(ct);
    }
}
