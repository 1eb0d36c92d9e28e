// Stand-in for the print server and the central server: the in-memory state (seeded from a JSON
// file), registered clients, OAuth2 tokens and authorization codes.
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;

namespace DesktopClient.Stubs.PrintServer;

internal sealed class Token
{
    public required string ClientId { get; init; }
    public JObject? User { get; init; }
    public required string Scope { get; init; }
    public DateTime Expires { get; set; }
}

internal sealed record AuthCode(string ClientId, string? RedirectUri, string? Scope, JObject User, DateTime Expires);

internal sealed class PrintServerState
{
    public const long UserNotFoundCode = 536870918;
    public const long PrinterNotFoundCode = 536870936;

    private static readonly string[] s_arrays =
    [
        "users", "queues", "printers", "jobs", "projects", "priceLists", "clientConfigurations", "authenticators",
        "driverStore", "clients", "statistics", "localJobs", "paymentSessions"
    ];
    private static readonly string[] s_secretUserFields = ["password", "cards", "pins", "accounts", "quotas"];

    private int _lastJobId;

    public JObject Data { get; }
    public Dictionary<string, byte[]> Files { get; } = new(StringComparer.OrdinalIgnoreCase);
    public Dictionary<string, Token> AccessTokens { get; } = new();
    public Dictionary<string, Token> RefreshTokens { get; } = new();
    public Dictionary<string, AuthCode> Codes { get; } = new();
    public TimeSpan TokenLifetime { get; }
    public bool IsCentral => Data["sites"] is JArray;

    private PrintServerState(JObject data)
    {
        Data = data;
        foreach (var name in s_arrays)
        {
            if (Data[name] is not JArray)
            {
                Data[name] = new JArray();
            }
        }
        if (Data["serverConfig"] is not JObject)
        {
            Data["serverConfig"] = new JObject();
        }
        if (Data["files"] is JObject files)
        {
            foreach (var file in files.Properties())
            {
                Files[file.Name] = Convert.FromBase64String((string)file.Value!);
            }
            Data.Remove("files");
        }
        TokenLifetime = TimeSpan.FromSeconds((int?)Data["tokenLifetimeSeconds"] ?? 3600);
        _lastJobId = Math.Max(NextId("jobs"), NextId("localJobs")) - 1;
    }

    public int NextJobId() => ++_lastJobId;

    public static PrintServerState Load(string seedPath) => new(JObject.Parse(File.ReadAllText(seedPath)));

    public JArray Array(string name) => (JArray)Data[name]!;
    public JObject Config => (JObject)Data["serverConfig"]!;

    public static int? Int(JToken? token) => token?.Type switch
    {
        JTokenType.Integer => (int)token,
        JTokenType.String when int.TryParse((string?)token, out var value) => value,
        _ => null
    };

    public static string NewSecret() => Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();

    public int NextId(string array) => Array(array).Select(x => Int(x["id"]) ?? 0).DefaultIfEmpty(0).Max() + 1;

    public JObject? ById(string array, int? id) =>
        id == null ? null : Array(array).OfType<JObject>().FirstOrDefault(x => Int(x["id"]) == id);

    public JObject? UserByName(string? username) => Array("users").OfType<JObject>()
        .FirstOrDefault(u => string.Equals((string?)u["username"], username, StringComparison.OrdinalIgnoreCase));

    public JObject? UserByCard(string card) => Array("users").OfType<JObject>()
        .FirstOrDefault(u => u["cards"] is JArray cards && cards.Any(c => (string?)c == card));

    public static JObject PublicUser(JObject user)
    {
        var copy = (JObject)user.DeepClone();
        foreach (var field in s_secretUserFields)
        {
            copy.Remove(field);
        }
        return copy;
    }

    public JObject? ClientById(string? clientId) => Array("clients").OfType<JObject>()
        .FirstOrDefault(c => (string?)c["client_id"] == clientId);

    public static bool ScopeWithin(string? requested, string? granted)
    {
        var allowed = (granted ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
        return (requested ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries).All(allowed.Contains);
    }

    public JObject IssueToken(string clientId, JObject? user, string scope)
    {
        var access = NewSecret();
        var token = new Token { ClientId = clientId, User = user, Scope = scope, Expires = DateTime.UtcNow + TokenLifetime };
        AccessTokens[access] = token;
        var response = new JObject
        {
            ["access_token"] = access,
            ["token_type"] = "Bearer",
            ["expires_in"] = (int)TokenLifetime.TotalSeconds,
            ["scope"] = scope,
        };
        if (scope.Split(' ').Contains("offline.access"))
        {
            var refresh = NewSecret();
            RefreshTokens[refresh] = token;
            response["refresh_token"] = refresh;
        }
        return response;
    }

    public Token? CheckBearer(string? authorization)
    {
        if (authorization == null || !authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }
        return AccessTokens.TryGetValue(authorization[7..].Trim(), out var token) && token.Expires > DateTime.UtcNow ? token : null;
    }
}
