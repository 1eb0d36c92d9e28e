/*
 * Holds one CUPS printer's attributes. Setting DeviceUri derives the connection scheme and the
 * localhost flag, and setting PrinterUriSupported derives the port and the queue identifier.
 */
namespace DesktopClient.PrintMonitor.MacOS.Ipp;

internal class Printer
{
    public string UUID;
    public string ConnectionInterface { get; private set; }
    public string Identificator { get; private set; }

    private string _deviceUri;

    public string PrinterName { get; set; }

    public bool IsLocalhostPrinter { get; private set; }
    public int Port;

    public string DeviceUri
    {
        get => _deviceUri;
        set
        {
            _deviceUri = value;
            var lower = value.ToLower();
            var separatorIndex = lower.IndexOf("://", StringComparison.Ordinal);
            ConnectionInterface = separatorIndex >= 0 ? lower[..separatorIndex] : lower;
            IsLocalhostPrinter = Uri.TryCreate(lower, UriKind.Absolute, out var uri) && NetUtils.IsLocalhostAddress(uri.Host);
        }
    }

    private Uri _printerUriSupported;

    public Uri PrinterUriSupported
    {
        get => _printerUriSupported;
        set
        {
            _printerUriSupported = value;
            Port = _printerUriSupported.Port;
            Identificator = _printerUriSupported.AbsolutePath.Replace("/printers/", "");
        }
    }
}
