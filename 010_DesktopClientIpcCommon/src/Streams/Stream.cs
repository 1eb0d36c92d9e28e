/*
 * Base for the pipe message formats, sharing one metadata frame: a 4-byte length in BitConverter
 * byte order followed by that many bytes of UTF-8 JSON. Subclasses write this frame first and then
 * their own body, and they read it back before reading the body.
 */
using Newtonsoft.Json;
using System.Text;

namespace DesktopClient.Ipc.Common.Streams;

public abstract class Stream
{
    protected System.IO.Stream _stream;
    public abstract Task<IMessage?> ReadAsync(CancellationToken ct);
    public abstract Task WriteAsync(object message, Dictionary<string, object> metadata, CancellationToken ct = default);

    protected Stream(System.IO.Stream stream)
    {
        _stream = stream;
    }

    public Task WriteByteAsync(byte b, CancellationToken ct)
    {
        var bytes = new[] { b };
        return _stream.WriteAsync(bytes, 0, bytes.Length, ct);
    }

    protected async Task WriteMetadataAsync(Dictionary<string, object> metadata, CancellationToken ct = default)
    {
        var serializedMetadata = JsonConvert.SerializeObject(metadata);
        var serializedMetadataUtf8 = Encoding.UTF8.GetBytes(serializedMetadata);

        // For example, metadata that serializes to 20 UTF-8 bytes is written as the length 20 in
        // four bytes, followed by those 20 bytes. Both ends use BitConverter, so the byte order
        // matches on the same machine.
        await _stream.WriteAsync(BitConverter.GetBytes(serializedMetadataUtf8.Length), ct).ConfigureAwait(false);
        await _stream.WriteAsync(serializedMetadataUtf8, ct).ConfigureAwait(false);
    }

    protected async Task<Dictionary<string, object>?> ReadMetadataAsync(CancellationToken ct = default)
    {
        var buffer = new byte[4096];
        await using var memoryStream = new MemoryStream();

        // Read data size
        var bytesRead = await _stream.ReadAsync(buffer.AsMemory(0, 4), ct).ConfigureAwait(false);
        // Zero bytes at the start means the other end closed without sending anything, which is
        // reported as null rather than as an error.
        if (bytesRead == 0)
        {
            return null;
        }

        // A read that returns only 1 to 3 bytes is treated as a broken frame and throws.
        if (bytesRead != 4)
        {
            throw new ArgumentException("Incomplete data size.");
        }

        var metadataLength = BitConverter.ToInt32(buffer, 0);

        // Read data
        while (metadataLength > 0)
        {
            // Reads in chunks of at most 4096 bytes until the stated length is used up. For
            // example, 5000 bytes take one read of up to 4096 and then the rest. An early end of
            // stream throws.
            bytesRead = await _stream.ReadAsync(buffer.AsMemory(0, Math.Min(buffer.Length, metadataLength)), ct)
                .ConfigureAwait(false);
            if (bytesRead == 0)
            {
                throw new ArgumentException("Incomplete data size.");
            }

            metadataLength -= bytesRead;
            await memoryStream.WriteAsync(buffer.AsMemory(0, bytesRead), ct).ConfigureAwait(false);
        }

        return JsonConvert.DeserializeObject<Dictionary<string, object>>(Encoding.UTF8.GetString(memoryStream.GetBuffer()));
    }
}
