/*
 * Identifies a driver by model, version, platform and hash, plus the path to its setup file.
 */
using Sellerex.Algorithm;

namespace PrinterDriverCore.Models;

public class PrinterDriverInfo
{
	public string Model { get; init; }

	public Version Version { get; set; }

	public string SetupFile { get; set; }

	public HashValue Hash { get; init; }

	public string Platform { get; init; }
}
