/*
 * Packs System.Version values into integers and unpacks them: 16 bits per part in a ulong, or 8
 * bits per part in a uint, with the major part highest.
 */
using System.Diagnostics.CodeAnalysis;

namespace PrinterDriverCore.Extensions;

internal static class ULongExtensions
{
	[SuppressMessage("Style", "IDE0047:Remove unnecessary parentheses")]
	public static System.Version ToVersion(this ulong value)
	{
		// Bits 63–48 hold the major part. For example, 0x0001000200030004 decodes to 1.2.3.4.
		var major = (int)((value >> (3 * 16)) & 0xFFFFUL);
		var minor = (int)((value >> (2 * 16)) & 0xFFFFUL);
		var build = (int)((value >> 16) & 0xFFFFUL);
		var revision = (int)((value >> 0) & 0xFFFFUL);

		return new System.Version(major, minor, build, revision);
	}

	public static ulong ToUlong(this System.Version version)
	{
		// An unset Build or Revision (-1) encodes as 0, and each part keeps only its low 16 bits.
		var encodePart = new Func<int, ushort, ulong>((value, shift) => value == -1 ? 0 : (ulong)(value & 0xFFFF) << shift);

		return
			encodePart(version.Major, 3 * 16) |
			encodePart(version.Minor, 2 * 16) |
			encodePart(version.Build, 1 * 16) |
			encodePart(version.Revision, 0 * 16);
	}

	public static uint ToUInt(this System.Version version)
	{
		// Each part keeps only its low 8 bits. For example, 10.0.19041.1 stores Build 19041 as
		// 0x61 and gives 0x0A006101.
		var encodePart = new Func<int, ushort, uint>((value, shift) => value == -1 ? 0 : (uint)((value & 0xFF) << shift));

		return
			encodePart(version.Major, 3 * 8) |
			encodePart(version.Minor, 2 * 8) |
			encodePart(version.Build, 1 * 8) |
			encodePart(version.Revision, 0 * 8);
	}
}
