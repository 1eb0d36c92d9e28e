/*
 * Names a stored printer configuration and records its file and hash.
 */
using Sellerex.Algorithm;

namespace PrinterDriverCore.Models;

public class PrinterConfiguration
{
	public string Name { get; set; }

	public string File { get; set; }

	public HashValue Hash { get; set; }
}
