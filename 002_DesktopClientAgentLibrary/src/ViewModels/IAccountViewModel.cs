/*
 * Account view exposing its reference and whether its limit is reached.
 */
namespace DesktopClient.Agent.Library.ViewModels;
public interface IAccountViewModel
{
    bool IsLimitReached { get; }
    string Reference { get; }
}
