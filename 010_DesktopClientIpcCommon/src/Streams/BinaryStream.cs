/*
 * Frames a binary payload as a metadata frame followed by raw bytes with no length, so the body
 * ends only when the writer closes the stream.
 */
using DesktopClient.Ipc.Common.Helpers;
using Newtonsoft.Json;

namespace DesktopClient.Ipc.Common.Streams;

public class BinaryStream : Stream
{
    public BinaryStream(System.IO.Stream stream) : base(stream)
    {
    }

    public async Task WriteAsync(System.IO.Stream stream, Dictionary<string, object> metadata, CancellationToken ct = default)
    {
        await WriteMetadataAsync(metadata, ct);
        // Copies the source from its current position to its end.
        await stream.CopyToAsync(_stream, ct);
    }

    public override async Task WriteAsync(object message, Dictionary<string, object> metadata,
        CancellationToken ct = default)
    {
        if (message is not System.IO.Stream stream)
        {
            throw new NotSupportedException();
        }

        await WriteMetadataAsync(metadata, ct);
        await stream.CopyToAsync(_stream, ct);
    }

    /// <summary>
    /// Reads only the metadata and returns the underlying stream with the body still unread, for
    /// the caller to consume. Null means the stream ended before any metadata arrived.
    /// </summary>
    public override async Task<IMessage?> ReadAsync(CancellationToken ct)
    {
        var metadata = await ReadMetadataAsync(ct);
        if (metadata == null) return null;

        return new StreamMessage
        {
            Metadata = metadata,
            Stream = _stream
        };
    }
}
