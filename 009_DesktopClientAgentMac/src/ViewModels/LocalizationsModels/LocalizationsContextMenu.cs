/*
 * Supplies the translated labels and tooltips of the context menu, each exported for binding under
 * the property's own name. Nothing is cached: every read asks the translation provider again. Keys
 * follow a pattern in which a menu entry's label comes from its name plus .Label and its tooltip
 * from its name plus .Description; for example, OpenAgentLogText reads OpenAgentLog.Label and
 * OpenAgentLogToolTip reads OpenAgentLog.Description.
 */
using DesktopClient.Shared.Providers;
using Foundation;

namespace DesktopClient.Agent.Mac.ViewModels.LocalizationsModels;

public class LocalizationsContextMenu : NSObject, ILocalizationViewModel
{
    /// <summary>
    /// Held for the object's lifetime and queried on every property read.
    /// </summary>
    private readonly ITranslationProvider _translationProvider;

    [ExportExtended("OpenAgentLogText")]
    public string OpenAgentLogText => _translationProvider.GetTranslation("OpenAgentLog.Label");

    [ExportExtended("OpenAgentLogToolTip")]
    public string OpenAgentLogToolTip => _translationProvider.GetTranslation("OpenAgentLog.Description");

    [ExportExtended("OpenServiceLogText")]
    public string OpenServiceLogText => _translationProvider.GetTranslation("OpenServiceLog.Label");

    [ExportExtended("OpenServiceLogToolTip")]
    public string OpenServiceLogToolTip => _translationProvider.GetTranslation("OpenServiceLog.Description");

    [ExportExtended("CollectLogsText")]
    public string CollectLogsText => _translationProvider.GetTranslation("CollectLogs.Label");

    [ExportExtended("CollectLogsToolTip")]
    public string CollectLogsToolTip => _translationProvider.GetTranslation("CollectLogs.Description");

    [ExportExtended("CaptureDriversText")]
    public string CaptureDriversText => _translationProvider.GetTranslation("CaptureDrivers.Label");

    [ExportExtended("CaptureDriversToolTip")]
    public string CaptureDriversToolTip => _translationProvider.GetTranslation("CaptureDrivers.Description");

    [ExportExtended("UpdatePrintersText")]
    public string UpdatePrintersText => _translationProvider.GetTranslation("UpdatePrinters.Label");

    [ExportExtended("UpdatePrintersToolTip")]
    public string UpdatePrintersToolTip => _translationProvider.GetTranslation("UpdatePrinters.Description");

    /// <summary>
    /// Exit, About, Help, Logs, Generate PIN and Admin Options have a label only, with no tooltip
    /// property.
    /// </summary>
    [ExportExtended("ExitText")]
    public string ExitText => _translationProvider.GetTranslation("Exit.Label");

    [ExportExtended("AboutText")]
    public string AboutText => _translationProvider.GetTranslation("About.Label");

    [ExportExtended("HelpText")]
    public string HelpText => _translationProvider.GetTranslation("Help.Label");

    [ExportExtended("LogsText")]
    public string LogsText => _translationProvider.GetTranslation("Logs.Label");

    [ExportExtended("GeneratePinText")]
    public string GeneratePinText => _translationProvider.GetTranslation("GeneratePin.Label");

    /// <summary>
    /// The property name ends in Label rather than Text, unlike most entries here, and bindings
    /// must use this exact name.
    /// </summary>
    [ExportExtended("AdminOptionsLabel")]
    public string AdminOptionsLabel => _translationProvider.GetTranslation("AdminOptions.Label");

    /// <summary>
    /// Here the tooltip comes before the label, the reverse of the other pairs, but the keys still
    /// follow the Label and Description pattern.
    /// </summary>
    [ExportExtended("RefreshConfigurationToolTip")]
    public string RefreshConfigurationToolTip => _translationProvider.GetTranslation("RefreshConfiguration.Description");

    [ExportExtended("RefreshConfigurationLabel")]
    public string RefreshConfigurationLabel => _translationProvider.GetTranslation("RefreshConfiguration.Label");

    public LocalizationsContextMenu(ITranslationProvider translationProvider)
    {
        _translationProvider = translationProvider;
    }
}
