namespace DesktopClient.Agent.Mac.ViewModels;

/// <summary>
/// Marks the localized-text models that the BootStrapper registers by assembly scan.
/// </summary>
public interface ILocalizationViewModel
{
}
