using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using DesktopClient.Agent.Library.Providers;
using DesktopClient.Shared.Configuration;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Ipc.Client.Services;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.Providers;
using DesktopClient.Shared.Services;
using Newtonsoft.Json;

namespace DesktopClient.Agent.Library.ViewModels;

/// <summary>
/// Handle about dialog's behavior.
/// </summary>
public class AboutViewModel : NotifyPropertyModel
{
    private string _version;
    private string _clientId;
    private string _configurationName;
    private string _printServer;
    private bool _printServerConnected;
    private string _centralServer;
    private string _copyToClipboard;
    private Uri _helpUri;

    private readonly ILogger<AboutViewModel> _logger;
    private readonly ICallerProxy<IConfigurationService> _configurationServiceProxy;
    /// <summary>
    /// Sentinel id for the built-in configuration, which is shown under the translated default name
    /// instead of the server-supplied one.
    /// </summary>
    private const int DefaultConfigurationId = -58;
    private readonly string _defaultConfigurationName;

    #region Ctor

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="logger">Logger.</param>
    /// <param name="appOptions">Application general configuration.</param>
    /// <param name="translationProvider">Translation provider.</param>
    /// <param name="configurationServiceProxy">Allows to send asynchronous request to a local web api.</param>
    /// <param name="helpUriProvider">Provider of 'GetHelpUrl'.</param>
    public AboutViewModel(ILogger<AboutViewModel> logger,
        IOptions<AppOptions> appOptions,
        ITranslationProvider translationProvider,
        ICallerProxy<IConfigurationService> configurationServiceProxy,
        HelpUriProvider helpUriProvider)
    {
        _logger = logger;
        _configurationServiceProxy = configurationServiceProxy;
        DesktopClientInfoLabel = translationProvider.GetTranslation("About.DesktopClientInfo");
        ClientIdLabel = translationProvider.GetTranslation("About.ClientId");
        ClientVersionLabel = translationProvider.GetTranslation("About.ClientVersion");
        ClientConfigurationLabel = translationProvider.GetTranslation("About.ClientConfiguration");
        PrintServerAddressLabel = translationProvider.GetTranslation("About.PrintServerAddress");
        CentralServerAddressLabel = translationProvider.GetTranslation("About.CentralServerAddress");
        DisconnectedLabel = translationProvider.GetTranslation("About.Disconnected");
        ConnectedLabel = translationProvider.GetTranslation("About.Connected");
        GetHelpLabel = translationProvider.GetTranslation("GetHelp.Label");
        _unknownLabel = translationProvider.GetTranslation("About.Unknown");
        _defaultConfigurationName = translationProvider.GetTranslation("Configuration.Default");

        HelpUri = helpUriProvider.Uri;
    }

    #endregion

    #region NotifyPropertyModel properties

    /// <summary>
    /// Version of the application.
    /// </summary>
    public string Version
    {
        get => _version;
        private set => SetValue(ref _version, value);
    }

    /// <summary>
    /// Client ID of the application.
    /// </summary>
    public string ClientId
    {
        get => _clientId;
        set => SetValue(ref _clientId, value);
    }

    /// <summary>
    /// Name of printer profile.
    /// </summary>
    public string ConfigurationName
    {
        get => _configurationName;
        set => SetValue(ref _configurationName, value);
    }

    /// <summary>
    /// Address of a print server.
    /// </summary>
    public string PrintServer
    {
        get => _printServer;
        set => SetValue(ref _printServer, value);
    }

    /// <summary>
    /// Is client connected to the print server?
    /// </summary>
    public bool PrintServerConnected
    {
        get => _printServerConnected;
        set => SetValue(ref _printServerConnected, value);
    }

    /// <summary>
    /// Address of a central server.
    /// </summary>
    public string CentralServer
    {
        get => _centralServer;
        set => SetValue(ref _centralServer, value);
    }

    /// <summary>
    /// Text to be copied to the clipboard.
    /// </summary>
    public string CopyToClipboard
    {
        get => _copyToClipboard;
        set => SetValue(ref _copyToClipboard, value);
    }

    /// <summary>
    /// Cached help url value.
    /// </summary>
    public Uri HelpUri
    {
        get => _helpUri;
        set => SetValue(ref _helpUri, value);
    }

    #endregion

    #region translated label

    /// <summary>
    /// Gets the label for the 'Desktop Client Info' elements in the about dialog.
    /// </summary>
    public string DesktopClientInfoLabel { get; }

    /// <summary>
    /// Gets the label for the 'Client ID' elements in the about dialog.
    /// </summary>
    public string ClientIdLabel { get; }

    /// <summary>
    /// Gets the label for the 'Client Version' elements in the about dialog.
    /// </summary>
    public string ClientVersionLabel { get; }

    /// <summary>
    /// Gets the label for the 'Client Configuration' elements in the about dialog.
    /// </summary>
    public string ClientConfigurationLabel { get; }

    /// <summary>
    /// Gets the label for the 'Print Server Address' elements in the about dialog.
    /// </summary>
    public string PrintServerAddressLabel { get; }

    /// <summary>
    /// Gets the label for the 'Central Server Address' elements in the about dialog.
    /// </summary>
    public string CentralServerAddressLabel { get; }

    /// <summary>
    /// Gets the label for the 'Disconnected' elements in the about dialog.
    /// </summary>
    public string DisconnectedLabel { get; }

    /// <summary>
    /// Gets the label for the 'Connected' elements in the about dialog.
    /// </summary>
    public string ConnectedLabel { get; }

    /// <summary>
    /// Gets the label for the 'Get Help' elements in the about dialog.
    /// </summary>
    public string GetHelpLabel { get; }

    /// <summary>
    /// Gets the label for the 'Unknown' elements in the about dialog.
    /// </summary>
    public string _unknownLabel { get; }

    #endregion

    /// <summary>
    /// Initializes the <see cref="AboutViewModel"/> by requesting the basic configuration information through a local
    /// web request call. This method sets various properties of the <see cref="AboutViewModel"/> based on the response
    /// received. If an error occurs during the request or processing of the response, reasonable defaults for the
    /// properties are set and certain information is omitted based on the nature of the error.
    /// </summary>
    public async Task InitializeAsync()
    {
        try
        {
            // Waits at most one second; a timeout or any other failure goes to the catch below,
            // which fills the fields with the unknown label.
            BasicConfigurationInfo response =
                await _configurationServiceProxy.CallAsync(proxy => proxy.GetBasicConfigurationInfoAsync(),
                    TimeSpan.FromSeconds(1));

            Version = response.ClientVersion;
            ClientId = response.ClientId;

            if (response.ConfigurationId == DefaultConfigurationId)
            {
                ConfigurationName = _defaultConfigurationName;
            }
            else
            {
                ConfigurationName = response.ConfigurationName ?? _unknownLabel;
            }

            if (response.PrintServerConnectionInfo != null)
            {
                PrintServer = FormatServerAddress(response.PrintServerConnectionInfo);
                // The connected flag is set only together with a known print server; otherwise it
                // stays false and the text shows the disconnected label.
                PrintServerConnected = response.PrintServerConnected;
            }
            else
            {
                PrintServer = _unknownLabel;
            }
            // Without central server info CentralServer stays null, which drops its line from the
            // clipboard text below.
            if (response.CentralServerConnectionInfo != null)
            {
                CentralServer = FormatServerAddress(response.CentralServerConnectionInfo);
            }
        }
        catch (Exception appEx)
        {
            _logger.LogError(appEx, "Initializataion about view model failed.");
            // CentralServer and PrintServerConnected are left as they were, so the clipboard text
            // still comes out, with unknown values and a disconnected print server.
            ConfigurationName = PrintServer = ClientId = Version = _unknownLabel;
        }

        // The central server line comes first and is omitted entirely when no address is known.
        // Label and value are separated by four spaces.
        var serverInformationLines = CentralServer != null
            ? $"{CentralServerAddressLabel}    {CentralServer}{Environment.NewLine}"
            : "";

        serverInformationLines +=
            $"{PrintServerAddressLabel}    {PrintServer}    {(PrintServerConnected ? ConnectedLabel : DisconnectedLabel)}";

        // Lines are joined with CRLF, while the server block above uses Environment.NewLine.
        CopyToClipboard = $"{DesktopClientInfoLabel}\r\n{ClientIdLabel}   {ClientId}\r\n{ClientVersionLabel}   {Version}\r\n{ClientConfigurationLabel}   {ConfigurationName}\r\n{serverInformationLines}";
    }

    /// <summary>
    /// Builds host[:port] with an optional name suffix. The https scheme is used only to detect the
    /// default port. For example, host "srv", port 443, name "Main" gives "srv (Main)", and port
    /// 8443 gives "srv:8443 (Main)".
    /// </summary>
    private static string FormatServerAddress(ConnectionInfo connectionInfo)
    {
        // Create a UriBuilder with the base URI and port
        var uriBuilder = new UriBuilder("https", connectionInfo.Address, connectionInfo.Port);

        // Get the Uri from the builder
        var uri = uriBuilder.Uri;

        // If the port is the default port for the scheme, don't include it in the output string
        var result = uri.IsDefaultPort ? uri.Host : $"{uri.Host}:{uri.Port}";

        var nameSuffix = connectionInfo.Name != null ? $" ({connectionInfo.Name})" : "";

        return result + nameSuffix;
    }
}
