using System.Formats.Tar;
using System.IO.Compression;

namespace Sellerex.Compression;

/// <summary>
/// tar.gz and zip archives of one file or of a directory tree.
/// </summary>
public static class Utils
{
    public static async Task CreateTarGzFromFileAsync(string sourceFile, string archiveFile)
    {
        await using var archive = File.Create(archiveFile);
        await using var gzip = new GZipStream(archive, CompressionLevel.Optimal);
        await using var writer = new TarWriter(gzip, TarEntryFormat.Pax);
        await writer.WriteEntryAsync(sourceFile, System.IO.Path.GetFileName(sourceFile)).ConfigureAwait(false);
    }

    public static async Task CreateTarGzFromDirectoryAsnyc(string sourceDirectory, string archiveFile)
    {
        await using var archive = File.Create(archiveFile);
        await using var gzip = new GZipStream(archive, CompressionLevel.Optimal);
        await TarFile.CreateFromDirectoryAsync(sourceDirectory, gzip, includeBaseDirectory: false).ConfigureAwait(false);
    }

    /// <summary>
    /// Whether the stream starts with the gzip magic bytes; the position is restored.
    /// </summary>
    public static bool IsGzArchiveStream(Stream stream)
    {
        var position = stream.Position;
        try
        {
            Span<byte> magic = stackalloc byte[2];
            return stream.ReadAtLeast(magic, 2, throwOnEndOfStream: false) == 2 && magic[0] == 0x1F && magic[1] == 0x8B;
        }
        finally
        {
            stream.Position = position;
        }
    }

    public static bool IsGzArchiveFile(this string path)
    {
        using var stream = File.OpenRead(path);
        return IsGzArchiveStream(stream);
    }

    /// <summary>
    /// Writes the first file of the archive to the destination file.
    /// </summary>
    public static async Task ExtractTarGzFileAsync(Stream source, string destinationFile)
    {
        await using var gzip = new GZipStream(source, CompressionMode.Decompress, leaveOpen: true);
        await using var reader = new TarReader(gzip);
        while (await reader.GetNextEntryAsync().ConfigureAwait(false) is { } entry)
        {
            if (entry.EntryType is TarEntryType.RegularFile or TarEntryType.V7RegularFile)
            {
                await entry.ExtractToFileAsync(destinationFile, overwrite: true).ConfigureAwait(false);
                return;
            }
        }

        throw new InvalidDataException("The archive holds no file.");
    }

    public static async Task ExtractTarGzToDirectoryAsync(Stream source, string destinationDirectory)
    {
        Directory.CreateDirectory(destinationDirectory);
        await using var gzip = new GZipStream(source, CompressionMode.Decompress, leaveOpen: true);
        await TarFile.ExtractToDirectoryAsync(gzip, destinationDirectory, overwriteFiles: true).ConfigureAwait(false);
    }

    /// <summary>
    /// Writes the first file of the zip archive to the destination file.
    /// </summary>
    public static void ExtractZipFile(Stream source, string destinationFile)
    {
        using var archive = new ZipArchive(source, ZipArchiveMode.Read, leaveOpen: true);
        var entry = archive.Entries.FirstOrDefault(x => !x.FullName.EndsWith('/'))
                    ?? throw new InvalidDataException("The archive holds no file.");
        entry.ExtractToFile(destinationFile, overwrite: true);
    }
}
