/*
 * Manages macOS CUPS printer queues through command-line tools. Printers are listed by parsing
 * lpstat output, which runs under the C locale so the regular expressions match English text. LPD
 * printers are added with a PPD from the model repository, and IPP printers with a temporary PPD
 * generated by ipp2ppd; both are then registered through lpadmin. Queues created here carry the
 * DC_PRINTER_ prefix and a normalized name, which lets GetDriverCorePrinters pick them out.
 * EnsureHealthyState restarts the CUPS scheduler when lpstat reports that it is not running.
 */
using System.ComponentModel;
using System.Runtime.Versioning;
using System.Text.RegularExpressions;
using DesktopClient.Interop.Mac.SystemApi;
using Microsoft.Extensions.Logging;
using PrinterDriverCore.Drivers;
using PrinterDriverCore.Models;
using PrinterDriverCore.Printers;
using Sellerex.Extensions;
using Sellerex.Storage;
using Sellerex.Utils;
using SystemUtils = DesktopClient.Interop.Mac.SystemApi.Utils;

namespace PrinterDriverCore.MacOs;

[SupportedOSPlatform("macos")]
internal partial class PrinterManager : BasePrinterManager, IPrinterManager
{
	private const string ipp2ppdPath = "/System/Library/Printers/Libraries/ipp2ppd";

	/// <summary>
	/// NormalizePrinterName replaces each of these characters with '_'. For example, "Office
	/// Printer #2" becomes "Office_Printer__2".
	/// </summary>
	private const string UnallowedPrinterNameCharacters = " \t/#";
	/// <summary>
	/// These assignments come before the command inside bash -c. Because they set LANG=C, lpstat
	/// prints the English text that the regexes and the "scheduler is not running" check expect.
	/// </summary>
	private const string EnglishLocale = "SOFTWARE= LANG=C";
	/// <summary>
	/// Marks the queues created by CreatePrinterAsync. GetDriverCorePrinters filters on this
	/// prefix.
	/// </summary>
	private const string PrinterPrefixName = "DC_PRINTER_";
	private const string PrinterNameGroup = "PrinterName";

	private readonly ILogger<PrinterManager> _logger;
	private readonly PpdModelsRepository _ppdRepository;

	private static string NormalizePrinterName(string printerName)
	{
		var result = printerName;
		UnallowedPrinterNameCharacters.ForEach(c => result = result.Replace(c, '_'));

		return result;
	}

	public PrinterManager(
		ILogger<PrinterManager> logger,
		IDriverManager driverManager,
		ITemporaryStorage temporaryStorage,
		IConfigurationManager configurationManager,
		PpdModelsRepository ppdRepository)
		: base(logger, temporaryStorage, driverManager, configurationManager)
		=> (_logger, _ppdRepository) = (logger, ppdRepository);

	public void Initialize()
	{
	}

	public Task AddPrinterAsync(PrinterInfo printer)
	{
		// Only LPR and IPP are supported. Raw and Unknown throw NotImplementedException before any
		// work is done.
		return printer.PortInfo.PortType switch
		{
			PortType.Lpr => AddLprPrinter(printer),
			PortType.Ipp => AddIppPrinterAsync(printer),
			_ => throw new NotImplementedException($"Unsupported port type | {nameof(printer.PortInfo.PortType)}={printer.PortInfo.PortType}")
		};
	}

	private async Task AddLprPrinter(PrinterInfo printer)
	{
		_logger.LogDebug("Creating LPD printer... | Name={PrinterName} | PrinterUri={PrinterUri}", printer.Name,
			printer.PortInfo.ToUri());

		// The driver is installed first. The PPD path is then resolved and written into the
		// caller's PrinterDriverInfo.SetupFile, which CreatePrinterAsync passes to lpadmin -P.
		await DriverManager.EnsureInstalledPrinterDriverAsync(printer.PrinterDriverInfo).ConfigureAwait(false);

		var ppdModel = await _ppdRepository.GetPpdModelAsync(printer.PrinterDriverInfo.Model, printer.PrinterDriverInfo.Version).ConfigureAwait(false);
		printer.PrinterDriverInfo.SetupFile = ppdModel.PpdFile;

		await CreatePrinterAsync(printer).ConfigureAwait(false);

		_logger.LogDebug("LPD printer created. | Name={PrinterName} | PrinterUri={PrinterUri}", printer.Name,
			printer.PortInfo.ToUri());
	}

	private async Task AddIppPrinterAsync(PrinterInfo printer)
	{
		_logger.LogDebug("Creating IPP printer... | Name={PrinterName} | PrinterUri={PrinterUri}", printer.Name,
			printer.PortInfo.Address);

		var ppdFile = await CreatePpdForIppAsync(printer.PortInfo.ToUri());
		// This overwrites the caller's SetupFile with the path of the generated temporary PPD.
		printer.PrinterDriverInfo.SetupFile = ppdFile;

		try
		{
			await CreatePrinterAsync(printer).ConfigureAwait(false);
			_logger.LogInformation("IPP Printer created | Name={PrinterName} | PrinterUri={PrinterUri}", printer.Name, printer.PortInfo.ToUri());
		}
		finally
		{
			Sellerex.Path.SafelyDeleteFile(ppdFile, _logger);
		}
	}

	private async Task CreatePrinterAsync(PrinterInfo printer)
	{
		// The queue name is the prefix plus the normalized name. -D keeps the original name as the
		// description, -E enables the queue, -v sets the device URI and -P gives the PPD.
		var processResult = await CommandExecutor.ExecuteAsync("lpadmin", TimeSpan.FromSeconds(30),
			$"-p \"{PrinterPrefixName}{NormalizePrinterName(printer.Name)}\"",
			$"-D \"{printer.Name}\"",
			"-E",
			$"-v \"{printer.PortInfo.ToUri().AbsoluteUri}\"",
			$"-P \"{printer.PrinterDriverInfo.SetupFile}\"").ConfigureAwait(false);

		processResult.EnsureSuccessResult();
	}

	public override IEnumerable<PrinterInfo> GetPrinters()
	{
		// -l -p prints each printer with its Description, and -v prints its "device for" line. The
		// two regexes below parse these two parts separately.
		var lpstatResult = ExecuteBashWithEnLocale("lpstat -l -p -v");

		// Maps each queue name to its description. For example, "printer DC_PRINTER_A is idle…"
		// followed by "Description: A" gives DC_PRINTER_A → A. Duplicate queue names make
		// ToDictionary throw.
		var friendlyNames = PrinterNameFriendlyNameRegex()
			.Matches(lpstatResult.StandardOutput)
			.ToDictionary(
				key => key.Groups[PrinterNameGroup].Value,
				value => value.Groups[nameof(PrinterInfo.FriendlyName)].Value
			);

		var currentUser = SystemUtils.GetCurrentUser();
		var globalPresets = PresetParser.ParseGlobalPresets(currentUser);

		var printersInfo = new List<PrinterInfo>();

		// Each device line yields one printer. A failure for one printer, such as a missing
		// description or an unparsable port, is logged and that printer is left out.
		foreach (Match printerDetails in PrinterDetailsRegex().Matches(lpstatResult.StandardOutput))
		{
			try
			{

				var printerInfo = new PrinterInfo
				{
					Name = printerDetails.Groups[PrinterNameGroup].Value,
					FriendlyName = friendlyNames[printerDetails.Groups[PrinterNameGroup].Value],
					PortInfo = new PortInfo
					{
						PortType = printerDetails.Groups["Protocol"].Value switch
						{
							"ipp" => PortType.Ipp,
							"lpd" => PortType.Lpr,
							_ => PortType.Unknown
						},
						Address = printerDetails.Groups["Domain"].Value,
						Uri = printerDetails.Groups["Uri"].Value,
						Port = printerDetails.Groups["Port"].Success ? uint.Parse(printerDetails.Groups["Port"].Value) : 515,
						Queue = printerDetails.Groups["Protocol"].Value == "lpd" ? printerDetails.Groups["Path"].Value : null
					},
					PrinterDriverInfo = PrinterDriverInfoMac.FromPpdFile(PpdModel.GetPpdFile(printerDetails.Groups[PrinterNameGroup].Value)),
					PrinterConfiguration = new PrinterConfigurationMac
					{
						Presets = globalPresets.Concat(
							PresetParser.ParseForPrinter(currentUser, printerDetails.Groups[PrinterNameGroup].Value))
					}
				};

				printersInfo.Add(printerInfo);
			}
			catch (Exception ex)
			{
				var printerName = printerDetails.Groups.ContainsKey(PrinterNameGroup) ? printerDetails.Groups[PrinterNameGroup].Value : "unknown";
				_logger.LogWarning(ex, "Failed to retrieve details for printer. | Name={PrinterName} ", printerName);
			}
		}

		return printersInfo;
	}

	/// <summary>
	/// Takes the queue name after "printer" up to a space, then lazily the first "Description:"
	/// value up to the end of that line.
	/// </summary>
	[GeneratedRegex(
		"printer\\s+(?<PrinterName>[^ ]+) [\\s\\S]*?Description:\\s{0,1}(?<FriendlyName>.+?)(?:\\r?\\n|\\r)",
		RegexOptions.Multiline, matchTimeoutMilliseconds: 5000)]
	private static partial Regex PrinterNameFriendlyNameRegex();

	/// <summary>
	/// The queue name excludes slashes, '#', backslash, '?', spaces and quotes. The URI is split
	/// into Protocol, Domain (word characters and dots), an optional Port and a Path.
	/// </summary>
	[GeneratedRegex(
		"device for (?<PrinterName>[^\\/#\\\\\\? \\\"\\']+): ?(?<Uri>(?<Protocol>\\w+):\\/\\/(?<Domain>[\\w.]+)([:](?<Port>[\\w]+))?\\/?(?<Path>[\\w\\.?=%&=\\-@\\/$,]*))",
		RegexOptions.Multiline, matchTimeoutMilliseconds: 5000)]
	private static partial Regex PrinterDetailsRegex();

	public async Task RemovePrinterAsync(PrinterInfo printer)
	{
		// Runs lpadmin -x on the normalized name with a one-minute timeout. On failure it throws a
		// Win32Exception carrying stderr, or the exception message when stderr is null.
		var commandExecutionResult = await CommandExecutor.ExecuteAsync("lpadmin", TimeSpan.FromMinutes(1),
				$"-x {NormalizePrinterName(printer.Name)}");

		if (!commandExecutionResult.Success)
		{
			throw new Win32Exception($"Removing printer via lpadmin failed | Error={commandExecutionResult.StandardError ?? commandExecutionResult.ExceptionMessage}");
		}
	}

	public void EnsureHealthyState()
	{
		var commandResult = ExecuteBashWithEnLocale("lpstat -r");
		commandResult.EnsureSuccessResult();
		// If CUPS reports that its scheduler is down, the cupsd launch daemon is loaded again
		// through launchctl.
		if (commandResult.StandardOutput.Contains("scheduler is not running", StringComparison.InvariantCultureIgnoreCase))
		{
			CommandExecutor.Execute("launchctl", TimeSpan.FromSeconds(10), "load /System/Library/LaunchDaemons/org.cups.cupsd.plist");
		}
	}

	private static Sellerex.Utils.CommandExecutionResult ExecuteBashWithEnLocale(string command)
	{
		// The whole command is wrapped in double quotes for bash -c, so it must not contain double
		// quotes itself. The timeout is 10 seconds.
		return CommandExecutor.Execute("bash", TimeSpan.FromSeconds(10), $"-c \"{EnglishLocale} {command}\"");
	}

	public IEnumerable<PrinterInfo> GetDriverCorePrinters()
	{
		return GetPrinters()
			.Where(printer => printer.Name.StartsWith(PrinterPrefixName));
	}
	
	private async Task<string> CreatePpdForIppAsync(Uri uri)
	{
		// Asks ipp2ppd to describe the device at this URI. Its standard output is the PPD text,
		// which is saved to a new temporary file that the caller must delete.
		var ippResult = await CommandExecutor.ExecuteAsync(ipp2ppdPath, TimeSpan.FromSeconds(10), $"\"{uri.AbsoluteUri}\"", "Anything");
		ippResult.EnsureSuccessResult();

		var targetFile = Sellerex.Path.GetTemporarySafeFile();
		await File.WriteAllTextAsync(targetFile, ippResult.StandardOutput);
		
		return targetFile;
	}

	public override Task UpdateConfigurationAsync(PrinterInfo printer)
	{
		// Matches an installed printer whose queue name or friendly name equals printer.Name,
		// ignoring case. First throws if there is none. The new configuration is then copied onto
		// that printer and imported.
		var installedPrinter = GetPrinters().First(p => p.Name.Equals(printer.Name, StringComparison.InvariantCultureIgnoreCase)
			|| p.FriendlyName.Equals(printer.Name, StringComparison.InvariantCultureIgnoreCase));

		installedPrinter.PrinterConfiguration = printer.PrinterConfiguration;
		return ConfigurationManager.ImportConfigurationAsync(installedPrinter);
	}
}
