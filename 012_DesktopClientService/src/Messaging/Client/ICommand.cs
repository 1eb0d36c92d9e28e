using DesktopClient.Shared.Models.Messages.Commands;

namespace DesktopClient.Service.Messaging.Client
{
    /// <summary>
    /// A server command handler looked up by CommandName.
    /// </summary>
    internal interface ICommand
    {
        /// <summary>
        /// Definition of the command. Via this definition the sender knows which command to execute.
        /// </summary>
        string CommandName { get; }

        Task<CommandResponse> ExecuteCommand(Command command);
    }
}
