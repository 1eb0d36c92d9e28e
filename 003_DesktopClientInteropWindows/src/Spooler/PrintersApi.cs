/*
 * Adds, updates and deletes Windows print queues through the WinSpool API, turning each failed
 * call into an exception built from the last Win32 error. Mutating methods open a full-access
 * handle through OpenPrinter and write a PRINTER_INFO structure back. An IPP printer is created
 * indirectly: the WSD port monitor receives the URI, then ports and printers are polled until a
 * queue appears on the matching port, and only then are the caller's name, comment and attributes
 * applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Threading;
using DesktopClient.Interop.Windows.Net32;
using Vanara.Extensions;
using Vanara.PInvoke;
using static Vanara.PInvoke.WinSpool;

namespace DesktopClient.Interop.Windows.Spooler;

[SupportedOSPlatform("windows")]
public class PrintersApi : IPrintersApi
{
    private readonly IPortsApi _portsApi;

    public IEnumerable<PRINTER_INFO_2> EnumPrinters()
    {
        // Covers local queues and printer connections at level 2, so each entry carries the port
        // name that the IPP wait matches against.
        return WinSpool.EnumPrinters<PRINTER_INFO_2>(
            PRINTER_ENUM.PRINTER_ENUM_LOCAL | PRINTER_ENUM.PRINTER_ENUM_CONNECTIONS
        );
    }

    public PrintersApi(IPortsApi? portsApi = null)
    {
        _portsApi = portsApi ?? new PortsApi();
    }

    public void AddPrinter(
        string printerName,
        string portName,
        string driverName,
        PRINTER_ATTRIBUTE attributes,
        string? comment = null
    )
    {
        var printerInfo = new PRINTER_INFO_2
        {
            Attributes = attributes,
            pPrinterName = printerName,
            pPortName = portName,
            pComment = comment,
            pDriverName = driverName,
        };

        // A null server name adds the printer on the local machine; the handle is only checked,
        // then released by the using declaration.
        using var hPrinter = WinSpool.AddPrinter(null, 2, ref printerInfo);
        if (hPrinter.IsInvalid)
            throw Win32ExceptionFormatter.CreateException(
                Marshal.GetLastWin32Error(),
                nameof(AddPrinter)
            );
    }

    public void AddPrinter(
        string printerUri,
        string printerName,
        PRINTER_ATTRIBUTE attributes,
        string? comment = null
    )
    {
        // The monitor receives the URI as UTF-16 with an explicit terminating null character.
        var printerUriBytes = System.Text.Encoding.Unicode.GetBytes(printerUri + "\0");
        XcvMonitor.CallXcvData("WSD Port", "AssocIppDirected", printerUriBytes);

        var printerInfo = WaitUntilIppPrinterIsFullyCreated(printerUri);

        using var hPrinter = OpenPrinter(printerInfo.pPrinterName, ACCESS_MASK.GENERIC_ALL);
        var printerInfo2 = GetPrinter<PRINTER_INFO_2>(hPrinter);
        // Level 2 is read back in full so only name, comment and attributes change.
        printerInfo2.pPrinterName = printerName;
        printerInfo2.pComment = comment;
        printerInfo2.Attributes = attributes;

        if (!SetPrinter(hPrinter, ref printerInfo2))
            throw Win32ExceptionFormatter.CreateException(
                Marshal.GetLastWin32Error(),
                nameof(SetPrinter)
            );
    }

    private PRINTER_INFO_2 WaitUntilIppPrinterIsFullyCreated(string printerUri)
    {
        // Polls every 100 ms for at most 10 seconds, roughly 100 attempts, before throwing a
        // TimeoutException.
        using var tokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        while (!tokenSource.IsCancellationRequested)
        {
            Thread.Sleep(100);
            var port = _portsApi
                .EnumPorts()
                .FirstOrDefault(info =>
                    info.PortDataWsd is not null
                    && info.PortDataWsd.Value.DeviceOrServiceUrl.Equals(printerUri)
                );
            if (port is not null)
            {
                var printerInfo = EnumPrinters()
                    .FirstOrDefault(printer => printer.pPortName == port.PortInfo.pPortName);
                // When no printer uses the port yet, FirstOrDefault yields a default struct with a
                // null name, so polling continues.
                if (!string.IsNullOrEmpty(printerInfo.pPrinterName))
                {
                    Thread.Sleep(500);
                    return printerInfo;
                }
            }
        }

        throw new TimeoutException("Ipp printer creation timeout");
    }

    public void UpdatePrinter(
        string printerName,
        PRINTER_ATTRIBUTE addAttributes,
        PRINTER_ATTRIBUTE clearAttributes,
        string? newName = null
    )
    {
        using var hPrinter = OpenPrinter(printerName, ACCESS_MASK.GENERIC_ALL);
        var printerInfo = GetPrinter<PRINTER_INFO_5>(hPrinter);
        printerInfo.pPrinterName = newName ?? printerName;
        // Setting happens before clearing, so a flag passed in both masks ends up cleared.
        printerInfo.Attributes = printerInfo.Attributes.SetFlags(addAttributes);
        printerInfo.Attributes = printerInfo.Attributes.ClearFlags(clearAttributes);
        if (!SetPrinter(hPrinter, ref printerInfo))
            throw Win32ExceptionFormatter.CreateException(
                Marshal.GetLastWin32Error(),
                nameof(SetPrinter)
            );
    }

    public SafeHPRINTER OpenPrinter(string printerName, ACCESS_MASK accessRights)
    {
        var printerDefaults = new PRINTER_DEFAULTS() { DesiredAccess = accessRights };

        // The caller owns the returned handle and must dispose it; on failure the Win32 error is
        // thrown instead.
        if (WinSpool.OpenPrinter(printerName, out var hPrinter, printerDefaults))
            return hPrinter;

        throw Win32ExceptionFormatter.CreateException(
            Marshal.GetLastWin32Error(),
            nameof(OpenPrinter)
        );
    }

    public void DeletePrinter(string printerName)
    {
        using var hPrinter = OpenPrinter(printerName, ACCESS_MASK.GENERIC_ALL);
        if (!WinSpool.DeletePrinter(hPrinter))
            throw Win32ExceptionFormatter.CreateException(
                Marshal.GetLastWin32Error(),
                nameof(DeletePrinter)
            );
    }
}
