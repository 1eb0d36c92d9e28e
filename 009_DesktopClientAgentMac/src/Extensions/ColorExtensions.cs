/*
 * Converts a System.Drawing color to an NSColor by passing its byte red, green, blue and alpha
 * components to NSColor.FromRgba.
 */
using System.Drawing;
using AppKit;

// ReSharper disable once CheckNamespace
namespace DesktopClient.Agent.Mac.Extensions;

internal static class ColorExtensions
{
    public static NSColor ConvertToNSColor(this Color color) => NSColor.FromRgba(color.R, color.G, color.B, color.A);
}
