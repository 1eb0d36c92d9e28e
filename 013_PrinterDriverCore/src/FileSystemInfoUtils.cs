/*
 * Splits a directory tree into regular files and outermost symlinks, leaving out files that lie
 * beneath a symlinked directory. The file sequence is lazy, so the tree is enumerated again each
 * time the caller iterates it.
 */
using static System.IO.Path;

namespace PrinterDriverCore;

public static class FileSystemInfoUtils
{
    public static void SeparateFilesAndSymlinks(
        string directory,
        out IEnumerable<FileInfo> regularFiles,
        out IEnumerable<FileSystemInfo> symlinks)
    {
        var dirInfo = new DirectoryInfo(directory);
        var fileSystemEntries = dirInfo.EnumerateFileSystemInfos("*", SearchOption.AllDirectories);
        var topLevelSymlinks = GetTopLevelSymlinks(fileSystemEntries);
        regularFiles = fileSystemEntries.OfType<FileInfo>().Where(
            file => !file.Attributes.HasFlag(FileAttributes.ReparsePoint)
               && !topLevelSymlinks.Exists(
                   symlink => file.FullName.StartsWith(symlink.FullName + DirectorySeparatorChar)));
        symlinks = topLevelSymlinks;
    }

    static List<FileSystemInfo> GetTopLevelSymlinks(IEnumerable<FileSystemInfo> allFileSystemEntries)
    {
        var symlinksList = allFileSystemEntries.Where(
            entry => entry.Attributes.HasFlag(FileAttributes.ReparsePoint)).ToList();
        // Drops links nested under another link: given /d/a and /d/a/b, only /d/a remains.
        // Appending the separator keeps /d/ab from matching /d/a.
        return symlinksList.Where(
            symlink => !symlinksList.Exists(parent => !ReferenceEquals(parent, symlink) && symlink.FullName.StartsWith(parent.FullName + DirectorySeparatorChar))).ToList();
    }
}
