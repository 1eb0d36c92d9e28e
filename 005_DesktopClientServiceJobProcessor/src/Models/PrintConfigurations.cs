/*
 * TLS versions are numbered 0 to 5 by default. Printing protocols count up from RAW = 1, so IPP is
 * 2 and LPRS is 8, and 0 has no name.
 */
using System.Net.Security;

namespace DesktopClient.Service.JobProcessor.Models
{
	public enum TlsProtocol
	{
		SSL2,
		SSL3,
		TLS1,
		TLS1_1,
		TLS1_2,
		TLS1_3,
	}

	public enum PrintingProtocol
	{
		RAW = 1,
		IPP,
		IPPS,
		Unknown,
		LPR,
		MPP,
		MPPS,
		LPRS,
	}
}
