/*
 * Bundles an optional directory, path substring and file pattern; each may be null.
 */
namespace PrinterDriverCore.MacOs;

internal record PpdWatchParams(
    string? Directory,
    string? PathMustContain,
    string? FilePattern);
