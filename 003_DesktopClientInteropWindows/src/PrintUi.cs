using System.Runtime.Versioning;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;

namespace DesktopClient.Interop.Windows;

/// <summary>
/// Interop for the PrintUI utility, specifically the PrintUIEntry function, which can be used to
/// manage printer settings through the Windows UI.
/// https://learn.microsoft.com/en-us/windows/win32/printdocs/printuientry
/// </summary>
[SupportedOSPlatform("windows")]
public static partial class PrintUi
{
	/// <summary>
	/// Runs the PrintUIEntry function in a new thread since it is UI related and seems to need its own context.
	/// </summary>
	/// <remarks>
	/// Initial attempts to run this with a call bypassing this (which creates a new thread for STA) yielded this exception:
	/// Unable to load DLL 'printui.dll': The specified module could not be found. (Exception from HRESULT: 0x8007007E)
	/// </remarks>
	/// <param name="command">
	/// Command and command parameters to execute against PrintUIEntry. See PrintUIEntry commands for details.
	/// </param>
	private static int InvokePrintUIEntryW(string command)
	{
		// Stays -1 if the thread never assigns it; a 30-second timeout throws before this value
		// can be returned.
		int result = -1;
		var thread = new Thread(() =>
		{
			result = PrintUIEntryW(IntPtr.Zero, IntPtr.Zero, command, 0);
		});
		// The apartment state must be set before Start; calling it afterwards throws.
		thread.SetApartmentState(ApartmentState.STA);
		thread.Start();
		// Wait for the thread to finish
		if (!thread.Join(TimeSpan.FromSeconds(30)))
		{
			// The worker thread is not stopped here and may still finish the call in the
			// background.
			throw new TimeoutException();
		}

		return result;
	}

	/// <summary>
	/// Rejects values containing double quotes, which would break out of the quoted command argument.
	/// </summary>
	private static void EnsureNoQuotes(string value, string paramName)
	{
		// A null value passes this check and is inserted into the command as an empty string.
		if (value != null && value.Contains('"'))
		{
			// Only double quotes are rejected; spaces and other characters stay inside the quoted
			// argument.
			throw new ArgumentException("The value must not contain double quotes.", paramName);
		}
	}

	/// <summary>
	/// Exports the settings for a printer to a specified file.
	/// </summary>
	/// <param name="printerName">The name of the printer to export settings for.</param>
	/// <param name="exportTo">The file path to export the settings to.</param>
	/// <param name="logger">The logger to use for debug logging.</param>
	public static void ExportSettings(string printerName, string exportTo, ILogger logger)
	{
		// Both checks run before any command is built or logged, so a rejected value never reaches
		// PrintUIEntry.
		EnsureNoQuotes(printerName, nameof(printerName));
		EnsureNoQuotes(exportTo, nameof(exportTo));

		// https://learn.microsoft.com/en-us/windows/win32/printdocs/using-rundll32-exe-to-set-and-change-printer-settings
		string command = $"/q /Ss /n \"{printerName}\" /a \"{exportTo}\" m";
		logger.LogDebug("Exporting printer settings. | Command={Command}", command);

		// Any non-zero return is treated as failure; a timeout surfaces as TimeoutException
		// instead.
		int result = InvokePrintUIEntryW(command);
		if (result != 0)
		{
			// The full command text, including the file path, is passed into the exception.
			throw Win32ExceptionFormatter.CreateException(result, nameof(PrintUIEntryW), command);
		}
	}

	/// <summary>
	/// Imports the settings for a printer from a specified file.
	/// </summary>
	/// <param name="printerName">The name of the printer to import settings to.</param>
	/// <param name="importFrom">The file path to import the settings from.</param>
	/// <param name="logger">The logger to use for debug logging.</param>
	public static void ImportSettings(string printerName, string importFrom, ILogger logger)
	{
		// Same validation as export; the import file path is quoted the same way.
		EnsureNoQuotes(printerName, nameof(printerName));
		EnsureNoQuotes(importFrom, nameof(importFrom));

		// https://learn.microsoft.com/en-us/windows/win32/printdocs/using-rundll32-exe-to-set-and-change-printer-settings
		string command = $"/q /Sr /n \"{printerName}\" /a \"{importFrom}\" m p r i H";
		// The command text is logged as is, printer name and file path included.
		logger.LogDebug("Importing printer settings. | Command={Command}", command);

		int result = InvokePrintUIEntryW(command);
		if (result != 0)
		{
			throw Win32ExceptionFormatter.CreateException(result, nameof(PrintUIEntryW), command);
		}
	}

	// Below are the underlying interop definitions for the PrintUIEntry function.
	// https://learn.microsoft.com/en-us/windows/win32/printdocs/printuientry

	/// <summary>
	/// Runs the PrintUIEntryW function with the specified window handle, instance handle, command line, and command show.
	/// This method will run on the calling thread.
	/// </summary>
	[LibraryImport("printui.dll", SetLastError = true, StringMarshalling = StringMarshalling.Utf16)]
	[UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvStdcall)])]
	private static partial int PrintUIEntryW(IntPtr hwnd, IntPtr hinst, [MarshalAs(UnmanagedType.LPWStr)] string lpszCmdLine, int nCmdShow);
}
