/*
 * Adapts the shared About view model for Cocoa bindings. Most exported values forward to the
 * wrapped BaseModel, so they reflect whatever the base has loaded once InitializeAsync has run.
 * Two labels are built from application options when the object is constructed and do not change
 * afterwards.
 */
using System.Threading.Tasks;
using DesktopClient.Agent.Library.ViewModels;
using DesktopClient.Shared.Configuration.Options;
using Foundation;
using Microsoft.Extensions.Options;

namespace DesktopClient.Agent.Mac.ViewModels;

[Register("AboutViewModel")]
public class AboutViewModel : ViewModel<DesktopClient.Agent.Library.ViewModels.AboutViewModel>
{
    [ExportExtended("Version")]
    public string Version => BaseModel.Version;

    [ExportExtended("ClientId")]
    public string ClientId => BaseModel.ClientId;

    [ExportExtended("ConfigurationName")]
    public string ConfigurationName => BaseModel.ConfigurationName;

    [ExportExtended("PrintServer")]
    public string PrintServer => BaseModel.PrintServer;

    /// <summary>
    /// A null central server becomes an empty string so the binding always receives text.
    /// </summary>
    [ExportExtended("CentralServer")]
    public string CentralServer => BaseModel.CentralServer ?? string.Empty;

    [ExportExtended("PrintServerConnected")]
    public bool PrintServerConnected => BaseModel.PrintServerConnected;

    /// <summary>
    /// Not exported, so views cannot bind to it; the About controller reads it when the copy button
    /// is pressed.
    /// </summary>
    public string CopyToClipboard => BaseModel.CopyToClipboard;


    //Labels
    [ExportExtended("DesktopClientInfoLabel")]
    public string DesktopClientInfoLabel { get; }

    [ExportExtended("ClientIdLabel")]
    public string ClientIdLabel => BaseModel.ClientIdLabel;

    [ExportExtended("ClientVersionLabel")]
    public string ClientVersionLabel => BaseModel.ClientVersionLabel;

    [ExportExtended("ClientConfigurationLabel")]
    public string ClientConfigurationLabel => BaseModel.ClientConfigurationLabel;

    [ExportExtended("PrintServerAddressLabel")]
    public string PrintServerAddressLabel => BaseModel.PrintServerAddressLabel;

    [ExportExtended("CentralServerAddressLabel")]
    public string CentralServerAddressLabel => BaseModel.CentralServerAddressLabel;

    [ExportExtended("DisconnectedLabel")]
    public string DisconnectedLabel => BaseModel.DisconnectedLabel;

    [ExportExtended("ConnectedLabel")]
    public string ConnectedLabel => BaseModel.ConnectedLabel;

    [ExportExtended("CopyrightLabel")]
    public string CopyrightLabel { get; }

    /// <summary>
    /// Tests the raw base value rather than the converted string, so only a null address hides the
    /// row; an empty but non-null address still shows it.
    /// </summary>
    [ExportExtended("IsCentralAddressVisible")]
    public bool IsCentralAddressVisible => BaseModel.CentralServer != null;

    public Task InitializeAsync()
    {
        // Returns the base task directly, so callers await the shared loading logic itself.
        return BaseModel.InitializeAsync();
    }

    public AboutViewModel(DesktopClient.Agent.Library.ViewModels.AboutViewModel baseViewModel,
        IOptions<AppOptions> appOptions)
        : base(baseViewModel)
    {
        // Options are read once here, so later changes to them are not reflected in these two
        // labels.
        CopyrightLabel = appOptions.Value.CopyRight;
        // For example, a branded name "A" and a friendly version "B" produce the label "A B".
        DesktopClientInfoLabel =
            $"{appOptions.Value.BrandedAppName} {appOptions.Value.FriendlyVersionName}";
    }
}
