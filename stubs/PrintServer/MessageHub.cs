// Stand-in for the print server's WebSocket messaging (/platform/messages): Hello, Subscribe with
// filters, Unsubscribe, topic messages to matching subscriptions, commands and their responses.
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DesktopClient.Stubs.PrintServer;

/// <summary>
/// Numeric "opcode" values on the wire, as 007's OpCode enum has them.
/// </summary>
internal enum OpCode
{
    Hello = 1,
    Subscribe = 2,
    Unsubscribe = 3,
    Message = 4,
    Cmd = 5,
    Result = 6,
    Error = 7,
    KeepAlive = 8
}

internal sealed class MessageHub
{
    private sealed class Connection(WebSocket socket)
    {
        public WebSocket Socket { get; } = socket;
        public SemaphoreSlim SendLock { get; } = new(1, 1);
        public JObject? Hello { get; set; }
        public ConcurrentDictionary<int, JObject> Subscriptions { get; } = new();
    }

    private sealed class PendingCommand
    {
        public TaskCompletionSource<JObject> Response { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);
        public int KeepAlives;
        public DateTime LastSeen = DateTime.UtcNow;
    }

    private readonly ConcurrentDictionary<Guid, Connection> _connections = new();
    private readonly ConcurrentDictionary<string, PendingCommand> _commands = new();
    private int _lastSubscriptionId;
    private int _lastMessageId;

    public async Task HandleAsync(HttpContext context)
    {
        if (!context.WebSockets.IsWebSocketRequest)
        {
            context.Response.StatusCode = StatusCodes.Status400BadRequest;
            return;
        }
        using var socket = await context.WebSockets.AcceptWebSocketAsync();
        var connection = new Connection(socket);
        var id = Guid.NewGuid();
        _connections[id] = connection;
        try
        {
            while (await ReceiveAsync(socket, context.RequestAborted) is { } text)
            {
                await OnFrameAsync(connection, text);
            }
            if (socket.State == WebSocketState.CloseReceived)
            {
                await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
            }
        }
        catch (Exception ex) when (ex is WebSocketException or OperationCanceledException)
        {
        }
        finally
        {
            _connections.TryRemove(id, out _);
        }
    }

    private static async Task<string?> ReceiveAsync(WebSocket socket, CancellationToken ct)
    {
        var buffer = new byte[4096];
        using var stream = new MemoryStream();
        WebSocketReceiveResult result;
        do
        {
            result = await socket.ReceiveAsync(buffer, ct);
            if (result.MessageType == WebSocketMessageType.Close)
            {
                return null;
            }
            stream.Write(buffer, 0, result.Count);
        } while (!result.EndOfMessage);
        return Encoding.UTF8.GetString(stream.ToArray());
    }

    private static async Task SendAsync(Connection connection, OpCode opCode, string? requestId, JToken? data, int? subscriptionId = null)
    {
        var message = new JObject { ["opcode"] = (int)opCode, ["requestId"] = requestId, ["data"] = data };
        if (subscriptionId != null)
        {
            message["subscriptionId"] = subscriptionId;
        }
        var bytes = Encoding.UTF8.GetBytes(message.ToString(Formatting.None));
        await connection.SendLock.WaitAsync();
        try
        {
            await connection.Socket.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None);
        }
        finally
        {
            connection.SendLock.Release();
        }
    }

    private static JObject ResultData(int code, string message) => new() { ["code"] = code, ["msg"] = message };

    private static OpCode? ReadOpCode(JObject message)
    {
        var token = message.GetValue("opcode", StringComparison.OrdinalIgnoreCase);
        return token?.Type switch
        {
            JTokenType.Integer when Enum.IsDefined(typeof(OpCode), (int)token) => (OpCode)(int)token,
            _ => null
        };
    }

    private async Task OnFrameAsync(Connection connection, string text)
    {
        JObject message;
        try
        {
            message = JObject.Parse(text);
        }
        catch (JsonException ex)
        {
            await SendAsync(connection, OpCode.Error, null, ResultData(400, "Invalid JSON: " + ex.Message));
            return;
        }
        var requestId = (string?)message["requestId"];
        var data = message["data"] as JObject;
        switch (ReadOpCode(message))
        {
            case OpCode.Hello:
                if (data == null || new[] { "clientId", "clientVersion", "clientName" }.Any(f => string.IsNullOrEmpty((string?)data[f]))
                    || data["supportedCommands"] is not JArray)
                {
                    await SendAsync(connection, OpCode.Error, requestId, ResultData(400, "Hello needs clientId, clientVersion, clientName and supportedCommands."));
                    return;
                }
                connection.Hello = data;
                await SendAsync(connection, OpCode.Result, requestId, ResultData(0, "OK"));
                break;
            case OpCode.Subscribe:
                var filters = data?["filter"] as JArray ?? [];
                if (string.IsNullOrEmpty((string?)data?["topic"])
                    || filters.Any(f => (string?)f["param"] == null || (string?)f["op"] is not ("=" or "iequals")))
                {
                    await SendAsync(connection, OpCode.Error, requestId, ResultData(400, "Subscribe needs a topic and filters of op '=' or 'iequals' with a param."));
                    return;
                }
                var subscriptionId = Interlocked.Increment(ref _lastSubscriptionId);
                connection.Subscriptions[subscriptionId] = new JObject { ["topic"] = data!["topic"], ["filter"] = filters };
                await SendAsync(connection, OpCode.Result, requestId, subscriptionId);
                break;
            case OpCode.Unsubscribe:
                if (PrintServerState.Int(data?["id"]) is { } id && connection.Subscriptions.TryRemove(id, out _))
                {
                    await SendAsync(connection, OpCode.Result, requestId, ResultData(0, "OK"));
                }
                else
                {
                    await SendAsync(connection, OpCode.Error, requestId, ResultData(404, "Unknown subscription."));
                }
                break;
            case OpCode.KeepAlive when requestId != null && _commands.TryGetValue(requestId, out var pending):
                Interlocked.Increment(ref pending.KeepAlives);
                pending.LastSeen = DateTime.UtcNow;
                break;
            case OpCode.Result when requestId != null && _commands.TryRemove(requestId, out var pending):
                pending.Response.TrySetResult(message);
                break;
            default:
                await SendAsync(connection, OpCode.Error, requestId, ResultData(400, "Unexpected message."));
                break;
        }
    }

    private static JToken? Lookup(JToken? payload, string path)
    {
        foreach (var part in path.Split('.'))
        {
            payload = (payload as JObject)?.GetValue(part, StringComparison.OrdinalIgnoreCase);
        }
        return payload;
    }

    private static bool Matches(JToken filter, JToken? payload)
    {
        var actual = Lookup(payload, (string)filter["param"]!);
        var expected = filter["value"];
        if (actual == null || expected == null)
        {
            return false;
        }
        return (string?)filter["op"] == "iequals"
            ? string.Equals(actual.ToString(), expected.ToString(), StringComparison.OrdinalIgnoreCase)
            : JToken.DeepEquals(actual, expected) || actual.ToString() == expected.ToString();
    }

    /// <summary>
    /// Sends the payload to every subscription of the topic whose filters all match; returns how many got it.
    /// </summary>
    public async Task<int> PublishAsync(string topic, JToken? payload)
    {
        var delivered = 0;
        foreach (var connection in _connections.Values)
        {
            foreach (var (subscriptionId, subscription) in connection.Subscriptions)
            {
                if ((string?)subscription["topic"] != topic || !subscription["filter"]!.All(f => Matches(f, payload)))
                {
                    continue;
                }
                var data = new JObject
                {
                    ["id"] = Interlocked.Increment(ref _lastMessageId),
                    ["topic"] = topic,
                    ["subscriptionId"] = subscriptionId,
                    ["params"] = payload,
                };
                try
                {
                    await SendAsync(connection, OpCode.Message, null, data, subscriptionId);
                    delivered++;
                }
                catch (WebSocketException)
                {
                }
            }
        }
        return delivered;
    }

    public JArray Clients() => new(_connections.Values.Select(c => new JObject
    {
        ["hello"] = c.Hello,
        ["subscriptions"] = new JArray(c.Subscriptions.Select(s => new JObject { ["id"] = s.Key, ["topic"] = s.Value["topic"], ["filter"] = s.Value["filter"] })),
    }));

    /// <summary>
    /// Sends a command to the client that said Hello with the given id (or the only one) and waits for its
    /// CommandResponse while keep-alives keep coming. Null when no such client is connected.
    /// </summary>
    public async Task<JObject?> SendCommandAsync(string? clientId, string type, JToken? parameters, int keepAliveTimeout, int executionTimeout)
    {
        var helloed = _connections.Values.Where(c => c.Hello != null).ToList();
        var connection = clientId == null
            ? (helloed.Count == 1 ? helloed[0] : null)
            : helloed.FirstOrDefault(c => string.Equals((string?)c.Hello!["clientId"], clientId, StringComparison.OrdinalIgnoreCase));
        if (connection == null)
        {
            return null;
        }
        var requestId = Guid.NewGuid().ToString();
        var pending = new PendingCommand();
        _commands[requestId] = pending;
        await SendAsync(connection, OpCode.Cmd, requestId, new JObject
        {
            ["type"] = type,
            ["params"] = parameters,
            ["clientId"] = connection.Hello!["clientId"],
            ["keepAliveTimeout"] = keepAliveTimeout,
            ["executionTimeout"] = executionTimeout,
        });
        var deadline = DateTime.UtcNow.AddSeconds(executionTimeout);
        while (!pending.Response.Task.IsCompleted
            && DateTime.UtcNow < deadline
            && DateTime.UtcNow - pending.LastSeen < TimeSpan.FromSeconds(keepAliveTimeout))
        {
            await Task.WhenAny(pending.Response.Task, Task.Delay(100));
        }
        _commands.TryRemove(requestId, out _);
        var result = new JObject { ["requestId"] = requestId, ["keepAlives"] = pending.KeepAlives };
        if (pending.Response.Task.IsCompleted)
        {
            result["response"] = pending.Response.Task.Result;
        }
        else
        {
            result["timedOut"] = true;
        }
        return result;
    }
}
