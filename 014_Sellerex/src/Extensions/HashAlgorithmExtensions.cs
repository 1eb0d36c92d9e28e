using System.Security.Cryptography;
using System.Text;

namespace Sellerex.Extensions;

public static class HashAlgorithmExtensions
{
    /// <summary>
    /// Lower-case hex digest of the file content.
    /// </summary>
    public static string CalculateHashFile(this HashAlgorithm algorithm, string path)
    {
        using var stream = File.OpenRead(path);
        return Convert.ToHexStringLower(algorithm.ComputeHash(stream));
    }

    /// <summary>
    /// Lower-case hex digest of a directory tree: each entry's relative path ('/' separated, in
    /// ordinal order) with its kind and its content digest or link target, so that the same tree gives
    /// the same digest on any machine. Symbolic links are not followed.
    /// </summary>
    public static string CalculcateHashDirectory(this HashAlgorithm algorithm, string directory, bool recursive)
    {
        var entries = new List<(string Path, string Description)>();
        CollectEntries(algorithm, new DirectoryInfo(directory), string.Empty, recursive, entries);
        var text = new StringBuilder();
        foreach (var entry in entries.OrderBy(x => x.Path, StringComparer.Ordinal))
        {
            text.Append(entry.Path).Append('\0').Append(entry.Description).Append('\n');
        }

        return Convert.ToHexStringLower(algorithm.ComputeHash(Encoding.UTF8.GetBytes(text.ToString())));
    }

    private static void CollectEntries(HashAlgorithm algorithm, DirectoryInfo directory, string prefix, bool recursive, List<(string, string)> entries)
    {
        foreach (var info in directory.EnumerateFileSystemInfos())
        {
            var relativePath = prefix + info.Name;
            if (info.LinkTarget is { } target)
            {
                entries.Add((relativePath, "L:" + target));
            }
            else if (info is DirectoryInfo subDirectory)
            {
                if (recursive)
                {
                    entries.Add((relativePath, "D"));
                    CollectEntries(algorithm, subDirectory, relativePath + "/", recursive, entries);
                }
            }
            else
            {
                entries.Add((relativePath, "F:" + algorithm.CalculateHashFile(info.FullName)));
            }
        }
    }
}
