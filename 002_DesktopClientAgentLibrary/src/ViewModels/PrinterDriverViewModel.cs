/*
 * Builds a list row for an installed printer from PrinterInfo through FromPrinterInfo, and
 * collects macOS presets when the code runs on macOS. Selection changes are notified, and
 * ConfigurationName and Notes stay editable after creation.
 */
using PrinterDriverCore.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace DesktopClient.Agent.Library.ViewModels;

public class PrinterDriverViewModel : NotifyPropertyModel, IListItemView
{
    private bool _selected;

    public PrinterInfo PrinterInfo { get; private init; }
    public string Name { get; private init; }
    public Version DriverVersion { get; private init; }
    public string DriverName { get; private init; }
    public string ConfigurationName { get; set; }
    public string Notes { get; set; }
    /// <summary>
    /// For example, driver "Model" at version 1.2.0 gives "Model • 1.2.0".
    /// </summary>
    public string Details => $"{DriverName} • {DriverVersion}";
    public string Queue { get; private init; }
    public string Platform { get; private init; }
    public IEnumerable<PresetViewModel> Presets { get; private init; }
    public bool Selected
    {
        get => _selected;
        set => SetValue(ref _selected, value);
    }

    public static PrinterDriverViewModel FromPrinterInfo(PrinterInfo printerInfo)
    {
        IEnumerable<PresetViewModel> presets = null;
        // Presets stays null on other platforms. On macOS the cast requires a
        // PrinterConfigurationMac and throws InvalidCastException for any other configuration
        // type.
        if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            var macPrinterConfiguration = (PrinterDriverCore.MacOs.PrinterConfigurationMac)printerInfo.PrinterConfiguration;
            presets = macPrinterConfiguration.Presets.Select(p => new PresetViewModel(p)).ToList();
        }

        return new PrinterDriverViewModel
        {
            PrinterInfo = printerInfo,
            Name = printerInfo.FriendlyName ?? printerInfo.Name,
            DriverVersion = printerInfo.PrinterDriverInfo?.Version,
            DriverName = printerInfo.PrinterDriverInfo?.Model,
            ConfigurationName = printerInfo.FriendlyName ?? printerInfo.Name,
            Queue = printerInfo.PortInfo.Queue,
            Platform = printerInfo.PrinterDriverInfo?.Platform,
            Presets = presets
        };
    }
}
