// Stands in for the SharpIpp NuGet package (not served here): the IPP/1.1 binary encoding (RFC 8010).
using System.Buffers.Binary;
using System.Text;
using SharpIpp.Models;
using SharpIpp.Protocol.Models;

namespace SharpIpp.Protocol;

internal static class IppEncoder
{
    public static byte[] Encode(IppRequestMessage request, int requestId)
    {
        using var stream = new MemoryStream();
        stream.Write([1, 1]);
        WriteInt16(stream, (short)request.IppOperation);
        WriteInt32(stream, requestId);
        foreach (var section in request.Sections)
        {
            stream.WriteByte((byte)section.Tag);
            string? previousName = null;
            foreach (var attribute in section.Attributes)
            {
                stream.WriteByte((byte)attribute.Tag);
                // A further value of the same attribute is written with an empty name.
                WriteString(stream, attribute.Name == previousName ? string.Empty : attribute.Name);
                previousName = attribute.Name;
                var value = attribute.Value switch
                {
                    null => [],
                    int i => BitConverter.GetBytes(BinaryPrimitives.ReverseEndianness(i)),
                    bool b => [b ? (byte)1 : (byte)0],
                    byte[] bytes => bytes,
                    var other => Encoding.UTF8.GetBytes(other.ToString()!)
                };
                WriteInt16(stream, (short)value.Length);
                stream.Write(value);
            }
        }

        stream.WriteByte((byte)SectionTag.EndOfAttributes);
        return stream.ToArray();
    }

    public static IppResponseMessage Decode(byte[] data)
    {
        var response = new IppResponseMessage
        {
            StatusCode = (IppStatusCode)BinaryPrimitives.ReadInt16BigEndian(data.AsSpan(2))
        };
        var position = 8;
        IppSection? section = null;
        var name = string.Empty;
        while (position < data.Length)
        {
            var tag = data[position++];
            if (tag == (byte)SectionTag.EndOfAttributes)
            {
                break;
            }

            if (tag < 0x10)
            {
                section = new IppSection { Tag = (SectionTag)tag };
                response.Sections.Add(section);
                continue;
            }

            var nameLength = BinaryPrimitives.ReadInt16BigEndian(data.AsSpan(position));
            var currentName = Encoding.UTF8.GetString(data, position + 2, nameLength);
            position += 2 + nameLength;
            var valueLength = BinaryPrimitives.ReadInt16BigEndian(data.AsSpan(position));
            var value = data.AsSpan(position + 2, valueLength);
            position += 2 + valueLength;
            if (currentName.Length > 0)
            {
                name = currentName;
            }

            section?.Attributes.Add(new IppAttribute((Tag)tag, name, DecodeValue((Tag)tag, value)));
        }

        response.Data = data[Math.Min(position, data.Length)..];
        return response;
    }

    private static object? DecodeValue(Tag tag, ReadOnlySpan<byte> value)
    {
        switch (tag)
        {
            case Tag.Integer or Tag.Enum when value.Length == 4:
                return BinaryPrimitives.ReadInt32BigEndian(value);
            case Tag.Boolean when value.Length == 1:
                return value[0] != 0;
            case Tag.DateTime when value.Length == 11:
                return new DateTimeOffset(BinaryPrimitives.ReadUInt16BigEndian(value), value[2], value[3], value[4], value[5], value[6], value[7] * 100,
                    new TimeSpan((value[8] == '-' ? -1 : 1) * value[9], value[10], 0));
            case Tag.TextWithLanguage or Tag.NameWithLanguage:
                var languageLength = BinaryPrimitives.ReadInt16BigEndian(value);
                var text = value[(2 + languageLength)..];
                return Encoding.UTF8.GetString(text[2..(2 + BinaryPrimitives.ReadInt16BigEndian(text))]);
            case Tag.OctetStringWithAnUnspecifiedFormat or Tag.Resolution or Tag.RangeOfInteger:
                return value.ToArray();
            case < Tag.Integer:
                return null;
            default:
                return Encoding.UTF8.GetString(value);
        }
    }

    private static void WriteInt16(Stream stream, short value)
    {
        Span<byte> buffer = stackalloc byte[2];
        BinaryPrimitives.WriteInt16BigEndian(buffer, value);
        stream.Write(buffer);
    }

    private static void WriteInt32(Stream stream, int value)
    {
        Span<byte> buffer = stackalloc byte[4];
        BinaryPrimitives.WriteInt32BigEndian(buffer, value);
        stream.Write(buffer);
    }

    private static void WriteString(Stream stream, string value)
    {
        var bytes = Encoding.UTF8.GetBytes(value);
        WriteInt16(stream, (short)bytes.Length);
        stream.Write(bytes);
    }
}
