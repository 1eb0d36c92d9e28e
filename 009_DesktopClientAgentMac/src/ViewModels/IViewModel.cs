namespace DesktopClient.Agent.Mac.ViewModels;

/// <summary>
/// Marks the objects a window or popover controller exposes to bindings as its Model.
/// </summary>
public interface IViewModel
{
}
