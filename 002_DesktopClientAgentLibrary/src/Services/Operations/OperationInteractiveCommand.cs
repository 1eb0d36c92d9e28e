/*
 * Pairs a display title with a command that an operation can expose.
 */
using System.Windows.Input;

namespace DesktopClient.Agent.Library.Services.Operations;

public record OperationInteractiveCommand(
    string Title,
    ICommand Command
);
