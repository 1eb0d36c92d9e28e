using System.Runtime.Versioning;
using Microsoft.Extensions.Logging;

namespace DesktopClient.Interop.Windows;

public interface IPrintUiApi
{
    void ExportSettings(string printerName, string exportTo, ILogger logger);
    void ImportSettings(string printerName, string importFrom, ILogger logger);
}

[SupportedOSPlatform("windows")]
public class PrintUiApi : IPrintUiApi
{
    public void ExportSettings(string printerName, string exportTo, ILogger logger)
        => PrintUi.ExportSettings(printerName, exportTo, logger);

    public void ImportSettings(string printerName, string importFrom, ILogger logger)
        => PrintUi.ImportSettings(printerName, importFrom, logger);
}
