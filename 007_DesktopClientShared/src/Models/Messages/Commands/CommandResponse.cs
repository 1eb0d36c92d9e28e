using Newtonsoft.Json;

namespace DesktopClient.Shared.Models.Messages.Commands;

/// <summary>
/// Result is serialized as "commandResult".
/// </summary>
public class CommandResponseData
{
	[JsonProperty("commandResult", Required = Required.Always)]
	public CommandResult Result { get; init; }
	public ResultData CommandData { get; init; }
}

public class CommandResponse : Result<CommandResponseData>
{
	/// <summary>
	/// Code is always 0. Message may be null.
	/// </summary>
	public CommandResponse(CommandResult commandResult, string message = null)
	{
		Data = new CommandResponseData
		{
			Result = commandResult,
			CommandData = new ResultData
			{
				Code = 0,
				Message = message
			}
		};
	}

    /// <summary>
    /// Echoes the request id so the server can match the reply to its command.
    /// </summary>
    public CommandResponse(string requestId, CommandResult commandResult, string message) : this(commandResult, message)
    {
        RequestId = requestId;
    }
}
