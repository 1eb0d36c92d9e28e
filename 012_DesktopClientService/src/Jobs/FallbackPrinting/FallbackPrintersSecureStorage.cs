/*
 * Persists the array of fallback printers in secure JSON storage under the key
 * "FallbackPrinting:Printers", with all behaviour coming from the scoped base class.
 */
using DesktopClient.Shared.RestApi.Models;
using Microsoft.Extensions.Logging;
using Sellerex.Storage;

namespace DesktopClient.Service.Jobs.FallbackPrinting;

internal class FallbackPrintersSecureStorage : ScopedSecureStorage<Printer[]>
{
	public FallbackPrintersSecureStorage(ILogger<FallbackPrintersSecureStorage> logger, SecureJsonStorage secureJsonStorage) : base(logger, secureJsonStorage, "FallbackPrinting:Printers", null!)
	{
	}
}
