// Stand-in for the print server and the central server: the REST routes the project's clients call
// (/api/v3/..., central /api/v2/...), the OAuth2 token route and authorize page, the WebSocket
// messaging route and a few /control routes for tests, over HTTPS on 127.0.0.1.
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;
using Microsoft.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DesktopClient.Stubs.PrintServer;

public sealed class PrintServerHost : IAsyncDisposable
{
    private static readonly string[] s_pausedStates = ["Paused", "HELD"];

    private readonly PrintServerState _state;
    private readonly MessageHub _hub = new();
    private WebApplication _app = null!;

    public int Port { get; private set; }
    public X509Certificate2 Certificate { get; }
    public string BaseAddress => $"https://127.0.0.1:{Port}";

    private PrintServerHost(PrintServerState state, X509Certificate2 certificate)
    {
        _state = state;
        Certificate = certificate;
    }

    /// <summary>
    /// Starts the stand-in on 127.0.0.1:<paramref name="port"/> (0 picks a free port, see <see cref="Port"/>).
    /// </summary>
    public static async Task<PrintServerHost> StartAsync(string seedPath, int port = 0, bool consoleLog = false)
    {
        var host = new PrintServerHost(PrintServerState.Load(seedPath), CreateCertificate());
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        if (consoleLog)
        {
            builder.Logging.AddSimpleConsole();
        }
        builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port, l => l.UseHttps(host.Certificate)));
        host._app = builder.Build();
        host.MapRoutes(host._app);
        await host._app.StartAsync();
        host.Port = new Uri(host._app.Urls.First()).Port;
        return host;
    }

    public Task WaitForShutdownAsync() => _app.WaitForShutdownAsync();

    public async ValueTask DisposeAsync()
    {
        await _app.StopAsync();
        await _app.DisposeAsync();
        Certificate.Dispose();
    }

    private static X509Certificate2 CreateCertificate()
    {
        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest("CN=127.0.0.1", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var names = new SubjectAlternativeNameBuilder();
        names.AddIpAddress(IPAddress.Loopback);
        names.AddDnsName("localhost");
        request.CertificateExtensions.Add(names.Build());
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension([new Oid("1.3.6.1.5.5.7.3.1")], false));
        using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
    }

    private static IResult Json(JToken? body, int status = 200) =>
        Results.Text(body?.ToString(Formatting.None) ?? "null", "application/json", Encoding.UTF8, status);

    private static IResult Error(int status, string error, string? message = null, long code = 0) =>
        Json(new JObject { ["error"] = error, ["code"] = code, ["message"] = message }, status);

    private static IResult UserNotFound() => Error(404, "not_found", "User not found.", PrintServerState.UserNotFoundCode);
    private static IResult PrinterNotFound() => Error(404, "not_found", "Printer not found.", PrintServerState.PrinterNotFoundCode);

    private static async Task<JToken?> ReadJsonAsync(HttpRequest request)
    {
        using var reader = new StreamReader(request.Body);
        var text = await reader.ReadToEndAsync();
        return string.IsNullOrWhiteSpace(text) ? null : JToken.Parse(text);
    }

    private static Token Tok(HttpContext context) => (Token)context.Items[nameof(Token)]!;

    private IResult Locked(Func<IResult> handler)
    {
        lock (_state)
        {
            return handler();
        }
    }

    /// <summary>
    /// The user a route names; a user token may only reach its own user.
    /// </summary>
    private IResult? CheckUser(HttpContext context, int userId, out JObject user)
    {
        user = _state.ById("users", userId)!;
        if (user == null)
        {
            return UserNotFound();
        }
        var tokenUser = Tok(context).User;
        return tokenUser != null && tokenUser != user ? Error(403, "access_denied", "Another user's data.") : null;
    }

    private void MapRoutes(WebApplication app)
    {
        app.Use(async (context, next) =>
        {
            try
            {
                await next(context);
            }
            catch (JsonException ex)
            {
                await Error(400, "invalid_request", ex.Message).ExecuteAsync(context);
            }
        });
        app.UseWebSockets();
        app.Map("/platform/messages", _hub.HandleAsync);
        MapAuth(app);

        foreach (var version in new[] { "v2", "v3" })
        {
            app.MapPost($"/api/{version}/clients", (Func<HttpContext, Task<IResult>>)(c => RegisterClient(c, version)));
            app.MapGet($"/api/{version}/server/status", () => version == "v2" && !_state.IsCentral
                ? Results.NotFound()
                : Locked(() => Json(new JObject { ["status"] = "running", ["version"] = _state.Config["version"] })));
        }

        var v2 = app.MapGroup("/api/v2").AddEndpointFilter(RequireToken);
        v2.MapGet("/sites", () => Locked(() => _state.IsCentral
            ? Json(new JObject { ["sites"] = _state.Array("sites"), ["count"] = _state.Array("sites").Count })
            : Results.NotFound()));

        var api = app.MapGroup("/api/v3").AddEndpointFilter(RequireToken);
        MapUsersAndAccounts(api);
        MapJobs(api);
        MapCatalog(api);
        MapDriverStore(api);
        MapControl(app.MapGroup("/control"));
    }

    private ValueTask<object?> RequireToken(EndpointFilterInvocationContext context, EndpointFilterDelegate next)
    {
        Token? token;
        lock (_state)
        {
            token = _state.CheckBearer(context.HttpContext.Request.Headers.Authorization);
        }
        if (token == null)
        {
            context.HttpContext.Response.Headers.WWWAuthenticate = "Bearer error=\"invalid_token\"";
            return ValueTask.FromResult<object?>(Error(401, "invalid_token", "Missing, unknown or expired access token."));
        }
        context.HttpContext.Items[nameof(Token)] = token;
        return next(context);
    }

    private async Task<IResult> RegisterClient(HttpContext context, string version)
    {
        if (version == "v2" && !_state.IsCentral)
        {
            return Results.NotFound();
        }
        var header = context.Request.Headers.Authorization.ToString();
        string? credentials = null;
        try
        {
            credentials = header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase) ? Encoding.UTF8.GetString(Convert.FromBase64String(header[6..].Trim())) : null;
        }
        catch (FormatException)
        {
        }
        var body = await ReadJsonAsync(context.Request) as JObject;
        var expected = _state.Data["clientRegistration"];
        if (credentials?.Split(':')[0] is not { Length: > 0 } softwareId || softwareId != (string?)body?["software_id"]
            || (expected != null && credentials != $"{expected["user"]}:{expected["password"]}"))
        {
            context.Response.Headers.WWWAuthenticate = "Basic";
            return Error(401, "access_denied", "Client registration needs Basic authentication as the software id.");
        }
        if (string.IsNullOrEmpty((string?)body?["client_name"]) || string.IsNullOrEmpty((string?)body["scope"]))
        {
            return Error(400, "invalid_request", "client_name and scope are required.");
        }
        return Locked(() =>
        {
            var client = new JObject
            {
                ["client_name"] = body["client_name"],
                ["client_id"] = PrintServerState.NewSecret(),
                ["client_secret"] = PrintServerState.NewSecret(),
                ["scope"] = body["scope"],
                ["software_id"] = body["software_id"],
                ["software_version"] = body["software_version"],
                ["server_version"] = _state.Config["version"],
            };
            _state.Array("clients").Add(client);
            var info = (JObject)client.DeepClone();
            info.Remove("software_id");
            info.Remove("software_version");
            return Json(info);
        });
    }

    private void MapAuth(WebApplication app)
    {
        app.MapPost("/api/auth/token", async (HttpContext context) =>
        {
            var request = await ReadJsonAsync(context.Request) as JObject ?? new JObject();
            return Locked(() => IssueForGrant(request));
        });

        foreach (var pattern in new[] { "/auth", "/{lang}/auth" })
        {
            app.MapGet(pattern, (Func<HttpContext, Task<IResult>>)Authorize);
            app.MapPost(pattern, (Func<HttpContext, Task<IResult>>)Authorize);
        }
    }

    private IResult IssueForGrant(JObject request)
    {
        var client = _state.ClientById((string?)request["client_id"]);
        if (client == null || (string?)client["client_secret"] != (string?)request["client_secret"])
        {
            return Error(401, "unauthorized_client", "Unknown client or wrong secret.");
        }
        var clientId = (string)client["client_id"]!;
        var scope = (string?)request["scope"];
        JObject? user = null;
        switch ((string?)request["grant_type"])
        {
            case "client_credentials":
                break;
            case "refresh_token":
                if (!_state.RefreshTokens.Remove((string?)request["refresh_token"] ?? "", out var previous) || previous.ClientId != clientId)
                {
                    return Error(400, "invalid_grant", "Unknown or used refresh token.");
                }
                if (!PrintServerState.ScopeWithin(scope, previous.Scope))
                {
                    return Error(400, "invalid_scope", "Scope beyond the original grant.");
                }
                user = previous.User;
                scope ??= previous.Scope;
                break;
            case "authorization_code":
                if (!_state.Codes.Remove((string?)request["code"] ?? "", out var code)
                    || code.Expires < DateTime.UtcNow
                    || (code.ClientId != clientId && code.ClientId != (string?)client["software_id"])
                    || (code.RedirectUri != null && request["redirect_uri"] != null && code.RedirectUri != (string?)request["redirect_uri"]))
                {
                    return Error(400, "invalid_grant", "Unknown, expired or mismatched authorization code.");
                }
                user = code.User;
                scope ??= code.Scope;
                break;
            case "login_info":
                if ((string?)request["login_info"]?["card"] is not { Length: > 0 } card)
                {
                    return Error(400, "invalid_request", "login_info needs a card.");
                }
                user = _state.UserByCard(card);
                if (user == null)
                {
                    return UserNotFound();
                }
                break;
            default:
                return Error(400, "unsupported_grant_type");
        }
        scope ??= (string?)client["scope"] ?? "";
        if (!PrintServerState.ScopeWithin(scope, (string?)client["scope"]))
        {
            return Error(400, "invalid_scope", "Scope beyond the client's registration.");
        }
        return Json(_state.IssueToken(clientId, user, scope));
    }

    /// <summary>
    /// The authorize page: signs the user in with username/password (query or form) and
    /// redirects to redirect_uri with a code; without credentials it shows the sign-in form.
    /// </summary>
    private async Task<IResult> Authorize(HttpContext context)
    {
        var p = context.Request.Query.ToDictionary(q => q.Key, q => q.Value.ToString());
        if (context.Request.HasFormContentType)
        {
            foreach (var field in await context.Request.ReadFormAsync())
            {
                p[field.Key] = field.Value.ToString();
            }
        }
        var redirectUri = p.GetValueOrDefault("redirect_uri");
        var clientId = p.GetValueOrDefault("client_id");
        lock (_state)
        {
            if (p.GetValueOrDefault("response_type") != "code" || string.IsNullOrEmpty(redirectUri)
                || !_state.Array("clients").Any(c => (string?)c["client_id"] == clientId || (string?)c["software_id"] == clientId))
            {
                return Results.Text("Bad authorize request: response_type=code, a known client_id and redirect_uri are required.", statusCode: 400);
            }
            if (!p.ContainsKey("username"))
            {
                var hidden = string.Concat(p.Where(x => x.Key != "password").Select(x =>
                    $"<input type=\"hidden\" name=\"{WebUtility.HtmlEncode(x.Key)}\" value=\"{WebUtility.HtmlEncode(x.Value)}\"/>"));
                return Results.Content($"<html><body><form method=\"post\" action=\"{context.Request.Path}\">{hidden}" +
                    "<input name=\"username\"/><input name=\"password\" type=\"password\"/><button type=\"submit\">Sign in</button></form></body></html>", "text/html");
            }
            var user = _state.UserByName(p["username"]);
            var query = new Dictionary<string, string?>();
            if (user == null || (string?)user["password"] != p.GetValueOrDefault("password"))
            {
                query["error"] = "access_denied";
            }
            else
            {
                var code = PrintServerState.NewSecret();
                _state.Codes[code] = new AuthCode(clientId!, redirectUri, p.GetValueOrDefault("scope"), user, DateTime.UtcNow.AddMinutes(5));
                query["code"] = code;
            }
            return Results.Redirect(QueryHelpers.AddQueryString(redirectUri, query));
        }
    }

    private void MapUsersAndAccounts(RouteGroupBuilder api)
    {
        api.MapGet("/users/current", (HttpContext c) => Locked(() => Tok(c).User is { } user
            ? Json(PrintServerState.PublicUser(user))
            : Error(403, "access_denied", "A user token is needed.")));
        api.MapGet("/users/find", (HttpContext c) => Locked(() =>
            _state.UserByName(c.Request.Query["username"].FirstOrDefault()) is { } user
                ? Json(PrintServerState.PublicUser(user))
                : UserNotFound()));
        api.MapPost("/users/{id:int}/pins", async (HttpContext c, int id) =>
        {
            var body = await ReadJsonAsync(c.Request);
            return Locked(() =>
            {
                if (CheckUser(c, id, out var user) is { } error)
                {
                    return error;
                }
                if (_state.Config["users"]?["userCanChangePin"]?.Value<bool>() != true)
                {
                    return Error(403, "access_denied", "Users may not change their PIN.");
                }
                if (user["pins"] is not JArray pins)
                {
                    user["pins"] = pins = new JArray();
                }
                if (body?["deleteOld"]?.Value<bool>() == true)
                {
                    pins.Clear();
                }
                string pin;
                do
                {
                    pin = RandomNumberGenerator.GetInt32(0, 1_000_000).ToString("D6");
                } while (_state.Array("users").Any(u => u["pins"] is JArray p && p.Any(x => (string?)x == pin)));
                pins.Add(pin);
                return Json(new JObject { ["pin"] = pin });
            });
        });
        api.MapGet("/users/{userId:int}/accounts", (HttpContext c, int userId) => Locked(() => CheckUser(c, userId, out var user) ?? Json(new JObject
        {
            ["credit"] = new JObject { ["enabled"] = _state.Config["credit"]?["enabled"] ?? false },
            ["quota"] = new JObject { ["enabled"] = _state.Config["quota"]?["enabled"] ?? false },
            ["accounts"] = user["accounts"] ?? new JArray(),
        })));
        api.MapGet("/users/{userId:int}/accounts/quota/balance", (HttpContext c, int userId) => Locked(() =>
            CheckUser(c, userId, out var user) ?? Json(new JObject { ["quotas"] = user["quotas"] ?? new JArray() })));

        api.MapPost("/accounts/{reference}/sessions", async (HttpContext c, string reference) =>
        {
            var body = await ReadJsonAsync(c.Request);
            return Locked(() =>
            {
                var user = _state.UserByName((string?)body?["username"]) ?? Tok(c).User;
                if (user == null)
                {
                    return UserNotFound();
                }
                if (FindAccount(user, reference) is not { } account)
                {
                    return Error(404, "not_found", "The user has no such account.");
                }
                var session = new JObject
                {
                    ["id"] = _state.NextId("paymentSessions"),
                    ["reference"] = reference,
                    ["username"] = user["username"],
                    ["payments"] = new JArray(),
                };
                _state.Array("paymentSessions").Add(session);
                return Json(new JObject { ["id"] = session["id"], ["balance"] = new JObject { ["amount"] = Balance(account) } });
            });
        });
        api.MapPost("/accounts/{reference}/sessions/{id:int}/payments", async (HttpContext c, string reference, int id) =>
        {
            var body = await ReadJsonAsync(c.Request);
            return Locked(() =>
            {
                if (FindSession(reference, id) is not { } session)
                {
                    return Error(404, "not_found", "Unknown payment session.");
                }
                var payments = (JArray)session["payments"]!;
                var payment = new JObject
                {
                    ["id"] = payments.Count + 1,
                    ["amount"] = body?["amount"] ?? body?["resources"]?["amount"] ?? 0,
                    ["request"] = body,
                    ["closed"] = false,
                };
                payments.Add(payment);
                return Json(new JObject { ["id"] = payment["id"] });
            });
        });
        api.MapPost("/accounts/{reference}/sessions/{id:int}/payments/{paymentId:int}/commit", (string reference, int id, int paymentId) => Locked(() =>
        {
            var session = FindSession(reference, id);
            var payment = session?["payments"]!.FirstOrDefault(p => (int?)p["id"] == paymentId);
            if (payment == null)
            {
                return Error(404, "not_found", "Unknown payment.");
            }
            if ((bool)payment["closed"]!)
            {
                // Committing a committed payment again finishes its session.
                session!.Remove();
                return Results.NoContent();
            }
            var account = FindAccount(_state.UserByName((string?)session!["username"])!, reference)!;
            var amount = (double)payment["amount"]!;
            if ((string?)account["type"] == "credit")
            {
                if (Balance(account) < amount)
                {
                    return Error(422, "insufficient_credit", "Not enough credit.");
                }
                account["limits"] ??= new JObject();
                account["limits"]!["price"] = Balance(account) - amount;
            }
            payment["closed"] = true;
            return Results.NoContent();
        }));
    }

    private static JObject? FindAccount(JObject user, string reference) => (user["accounts"] as JArray)?.OfType<JObject>()
        .FirstOrDefault(a => string.Equals((string?)a["reference"], reference, StringComparison.OrdinalIgnoreCase));

    private static double Balance(JObject account) => (double?)account["limits"]?["price"] ?? 0;

    private JObject? FindSession(string reference, int id) => _state.Array("paymentSessions").OfType<JObject>()
        .FirstOrDefault(s => (int?)s["id"] == id && string.Equals((string?)s["reference"], reference, StringComparison.OrdinalIgnoreCase));

    private sealed record JobChange(JObject Job, string? OldState, string NewState);

    private static JObject PublicJob(JObject job)
    {
        var copy = (JObject)job.DeepClone();
        copy.Remove("script");
        copy.Remove("scriptStep");
        copy.Remove("answers");
        return copy;
    }

    private static JToken? PendingScriptStep(JObject job) =>
        job["script"] is JArray script && (PrintServerState.Int(job["scriptStep"]) ?? 0) is var step && step < script.Count ? script[step] : null;

    private static JObject ScriptCollection(JObject job, JToken step) => new()
    {
        ["scripts"] = new JArray(new JObject { ["jobId"] = job["id"], ["fieldSets"] = step }),
        ["count"] = 1,
    };

    private static JobChange SetState(JObject job, string state)
    {
        var change = new JobChange(job, (string?)job["state"], state);
        job["state"] = state;
        return change;
    }

    /// <summary>
    /// A job a route may touch: it exists, and a user token owns it.
    /// </summary>
    private IResult? CheckJob(HttpContext context, int jobId, out JObject job)
    {
        job = _state.ById("jobs", jobId)!;
        if (job == null)
        {
            return Error(404, "not_found", $"Job {jobId} not found.");
        }
        var user = Tok(context).User;
        return user != null && PrintServerState.Int(job["ownerId"]) != PrintServerState.Int(user["id"])
            ? Error(403, "access_denied", $"Job {jobId} belongs to another user.")
            : null;
    }

    private static IEnumerable<int> JobIds(JToken? body) =>
        (body?["jobs"] as JArray ?? []).Select(x => (int)x);

    private async Task PublishJobChangesAsync(List<JobChange> changes)
    {
        foreach (var owner in changes.GroupBy(c => PrintServerState.Int(c.Job["ownerId"])))
        {
            var stateChanges = new JArray(owner.Select(change =>
            {
                var job = change.Job;
                var details = new JObject
                {
                    ["externalId"] = job["externalId"],
                    ["queueId"] = job["queueId"],
                    ["jobFileLocation"] = PrintServerState.Int(job["jobFileLocation"]) ?? 0,
                    ["submitter"] = job["submitter"],
                    ["computer"] = job["computer"],
                };
                if (PrintServerState.Int(_state.ById("queues", PrintServerState.Int(job["queueId"]))?["type"]) is { } queueType)
                {
                    details["queueType"] = queueType;
                }
                return new JObject
                {
                    ["jobId"] = job["id"],
                    ["ownerId"] = owner.Key,
                    ["oldState"] = change.OldState,
                    ["state"] = change.NewState,
                    ["job"] = details,
                };
            }));
            await _hub.PublishAsync("jobList.change", new JObject { ["userId"] = owner.Key, ["jobsStateChange"] = stateChanges });
            foreach (var stateChange in stateChanges)
            {
                await _hub.PublishAsync("job.stateChange", stateChange);
            }
        }
    }

    private void MapJobs(RouteGroupBuilder api)
    {
        api.MapGet("/jobs/paused", (HttpContext c) => Locked(() =>
        {
            if (Tok(c).User is not { } user)
            {
                return Error(403, "access_denied", "A user token is needed.");
            }
            var jobs = new JArray(_state.Array("jobs").OfType<JObject>()
                .Where(j => PrintServerState.Int(j["ownerId"]) == PrintServerState.Int(user["id"])
                    && s_pausedStates.Contains((string?)j["state"], StringComparer.OrdinalIgnoreCase))
                .Select(PublicJob));
            return Json(new JObject { ["jobs"] = jobs, ["count"] = jobs.Count });
        }));
        api.MapPost("/jobs/process", async (HttpContext c) =>
        {
            var body = await ReadJsonAsync(c.Request);
            var changes = new List<JobChange>();
            var scripts = new JArray();
            lock (_state)
            {
                var jobs = new List<JObject>();
                foreach (var id in JobIds(body))
                {
                    if (CheckJob(c, id, out var job) is { } error)
                    {
                        return error;
                    }
                    if (!s_pausedStates.Contains((string?)job["state"], StringComparer.OrdinalIgnoreCase))
                    {
                        return Error(409, "conflict", $"Job {id} is not waiting for release.");
                    }
                    jobs.Add(job);
                }
                foreach (var job in jobs)
                {
                    job["projectId"] = body?["projectId"];
                    job["account"] = body?["account"];
                    if (PendingScriptStep(job) is { } step)
                    {
                        scripts.Add(ScriptCollection(job, step)["scripts"]![0]!);
                    }
                    else
                    {
                        changes.Add(SetState(job, "Ready"));
                    }
                }
            }
            await PublishJobChangesAsync(changes);
            return scripts.Count == 0 ? Results.Ok() : Json(new JObject { ["scripts"] = scripts, ["count"] = scripts.Count });
        });
        api.MapPost("/jobs/{jobId:int}/script", async (HttpContext c, int jobId) =>
        {
            var answers = await ReadJsonAsync(c.Request) as JObject;
            JobChange change;
            lock (_state)
            {
                if (CheckJob(c, jobId, out var job) is { } error)
                {
                    return error;
                }
                if (PendingScriptStep(job) is not JArray step)
                {
                    return Error(409, "conflict", $"Job {jobId} asks no questions.");
                }
                foreach (var question in step)
                {
                    var answer = answers?[question["id"]!.ToString()] as JObject;
                    var missing = (question["fields"] as JArray ?? []).FirstOrDefault(f => answer?[f["id"]!.ToString()] == null);
                    if (answer == null || missing != null)
                    {
                        return Error(400, "invalid_request", $"Question {question["id"]} is not fully answered.");
                    }
                }
                if (job["answers"] is not JArray given)
                {
                    job["answers"] = given = new JArray();
                }
                given.Add(answers!);
                job["scriptStep"] = (PrintServerState.Int(job["scriptStep"]) ?? 0) + 1;
                if (PendingScriptStep(job) is { } next)
                {
                    return Json(ScriptCollection(job, next));
                }
                change = SetState(job, "Ready");
            }
            await PublishJobChangesAsync([change]);
            return Results.Ok();
        });
        api.MapPost("/jobs/delete", async (HttpContext c) =>
        {
            var body = await ReadJsonAsync(c.Request);
            var changes = new List<JobChange>();
            lock (_state)
            {
                foreach (var id in JobIds(body))
                {
                    var error = CheckJob(c, id, out var job);
                    if (error is IStatusCodeHttpResult { StatusCode: 403 })
                    {
                        return error;
                    }
                    if (job != null)
                    {
                        job.Remove();
                        changes.Add(SetState(job, "Deleted"));
                    }
                }
            }
            await PublishJobChangesAsync(changes);
            return Results.Ok();
        });
        api.MapDelete("/jobs/{jobId:int}", async (HttpContext c, int jobId) =>
        {
            JobChange change;
            lock (_state)
            {
                if (CheckJob(c, jobId, out var job) is { } error)
                {
                    return error;
                }
                job.Remove();
                change = SetState(job, "Deleted");
            }
            await PublishJobChangesAsync([change]);
            return Results.NoContent();
        });
        api.MapPost("/jobs/local", async (HttpContext c) =>
        {
            var body = await ReadJsonAsync(c.Request) as JObject;
            return Locked(() =>
            {
                if (body == null)
                {
                    return Error(400, "invalid_request", "A local job is needed.");
                }
                var user = _state.UserByName((string?)body["owner"]) ?? _state.ById("users", PrintServerState.Int(body["userId"]));
                if (user == null)
                {
                    return UserNotFound();
                }
                if (PrintServerState.Int(body["printerId"]) is { } printerId && _state.ById("printers", printerId) == null)
                {
                    return PrinterNotFound();
                }
                var job = (JObject)body.DeepClone();
                job["id"] = _state.NextJobId();
                job["userId"] = user["id"];
                _state.Array("localJobs").Add(job);
                return Json(new JObject { ["userId"] = user["id"], ["jobId"] = job["id"] });
            });
        });
        // A client-spooled job: its data stays on the client until the release command asks for it.
        api.MapPost("/jobs/client", async (HttpContext c) =>
        {
            var body = await ReadJsonAsync(c.Request) as JObject;
            return Locked(() =>
            {
                if ((string?)body?["uuid"] is not { Length: > 0 } uuid)
                {
                    return Error(400, "invalid_request", "A client job with a uuid is needed.");
                }
                if (_state.UserByName((string?)body["owner"]) is not { } user)
                {
                    return UserNotFound();
                }
                var queue = _state.Array("queues").FirstOrDefault(q => string.Equals((string?)q["name"], (string?)body["queue"]?["name"], StringComparison.OrdinalIgnoreCase));
                var job = new JObject
                {
                    ["id"] = _state.NextJobId(), ["ownerId"] = user["id"], ["queueId"] = queue?["id"], ["state"] = "Paused",
                    ["name"] = body["name"], ["externalId"] = uuid, ["submitter"] = body["owner"], ["computer"] = body["computer"],
                    ["size"] = body["size"], ["jobFileLocation"] = 1,
                };
                _state.Array("jobs").Add(job);
                return Json(new JObject { ["id"] = job["id"] });
            });
        });
    }

    private static readonly Regex s_projectClause = new(@"(\w+)=([~^])'((?:[^']|'')*)'");

    private static bool ProjectMatches(JObject project, string filter) => s_projectClause.Matches(filter).Any(m =>
    {
        var value = (string?)project[m.Groups[1].Value] ?? "";
        var text = m.Groups[3].Value.Replace("''", "'");
        return m.Groups[2].Value == "^"
            ? value.StartsWith(text, StringComparison.OrdinalIgnoreCase)
            : value.Contains(text, StringComparison.OrdinalIgnoreCase);
    });

    private void MapCatalog(RouteGroupBuilder api)
    {
        api.MapGet("/projects", (HttpContext c) => Locked(() =>
        {
            var filter = c.Request.Query["filter"].FirstOrDefault();
            var projects = _state.Array("projects").OfType<JObject>().Where(p => filter == null || ProjectMatches(p, filter)).ToList();
            var top = PrintServerState.Int(c.Request.Query["top"].FirstOrDefault()) ?? projects.Count;
            return Json(new JObject { ["projects"] = new JArray(projects.Take(top)), ["count"] = projects.Count });
        }));
        api.MapPut("/projects/{id:int}/favorite", async (HttpContext c, int id) =>
        {
            var body = await ReadJsonAsync(c.Request);
            return Locked(() =>
            {
                if (_state.ById("projects", id) is not { } project)
                {
                    return Error(404, "not_found", "Unknown project.");
                }
                project["favorite"] = body?["favorite"]?.Value<bool>() ?? false;
                return Results.NoContent();
            });
        });
        api.MapGet("/queues", () => Locked(() => Json(new JObject { ["queues"] = _state.Array("queues"), ["count"] = _state.Array("queues").Count })));
        api.MapGet("/printers", (HttpContext c) => Locked(() =>
        {
            var name = c.Request.Query["name"].FirstOrDefault();
            var printers = new JArray(_state.Array("printers").Where(p => name == null || string.Equals((string?)p["name"], name, StringComparison.OrdinalIgnoreCase)));
            return Json(new JObject { ["printers"] = printers, ["count"] = printers.Count });
        }));
        api.MapPost("/printers", async (HttpContext c) =>
        {
            var body = await ReadJsonAsync(c.Request) as JObject;
            return Locked(() =>
            {
                if (string.IsNullOrEmpty((string?)body?["name"]))
                {
                    return Error(400, "invalid_request", "A printer needs a name.");
                }
                if (_state.Array("printers").Any(p => string.Equals((string?)p["name"], (string?)body["name"], StringComparison.OrdinalIgnoreCase)))
                {
                    return Error(409, "conflict", "A printer of that name exists.");
                }
                var printer = (JObject)body.DeepClone();
                printer["id"] = _state.NextId("printers");
                _state.Array("printers").Add(printer);
                return Json(printer, 201);
            });
        });
        api.MapGet("/priceList", (HttpContext c) => Locked(() =>
        {
            var userId = PrintServerState.Int(c.Request.Query["userId"].FirstOrDefault());
            var printerId = PrintServerState.Int(c.Request.Query["printerId"].FirstOrDefault());
            if (userId != null && _state.ById("users", userId) == null)
            {
                return UserNotFound();
            }
            if (printerId != null && _state.ById("printers", printerId) == null)
            {
                return PrinterNotFound();
            }
            var lists = _state.Array("priceLists");
            var list = lists.FirstOrDefault(l => printerId != null && PrintServerState.Int(l["printerId"]) == printerId)
                ?? lists.FirstOrDefault(l => l["printerId"] == null);
            return list == null
                ? Error(422, "unprocessable_entity", "No price list for this printer.")
                : Json(new JObject { ["counterPrice"] = list["counterPrice"], ["version"] = list["version"] });
        }));
        api.MapGet("/mdc/config", () => Locked(() => Json(_state.Config)));
        api.MapGet("/mdc/clients/{hostname}/configuration", (string hostname) => Locked(() =>
        {
            var configurations = _state.Array("clientConfigurations").OfType<JObject>().ToList();
            var configuration = configurations.FirstOrDefault(x => string.Equals((string?)x["hostname"], hostname, StringComparison.OrdinalIgnoreCase))
                ?? configurations.FirstOrDefault(x => (string?)x["hostname"] == "*");
            if (configuration == null)
            {
                return Error(404, "not_found", "No configuration for this host.");
            }
            var copy = (JObject)configuration.DeepClone();
            copy.Remove("hostname");
            return Json(copy);
        }));
        api.MapPost("/mdc/statistics", async (HttpContext c) =>
        {
            var body = await ReadJsonAsync(c.Request) as JObject;
            return Locked(() =>
            {
                if (body == null)
                {
                    return Error(400, "invalid_request", "Statistics are needed.");
                }
                if (_state.ById("printers", PrintServerState.Int(body["printerId"])) == null)
                {
                    return PrinterNotFound();
                }
                _state.Array("statistics").Add(body);
                return Results.NoContent();
            });
        });
        api.MapGet("/authenticators", () => Locked(() => Json(new JObject { ["authenticators"] = _state.Array("authenticators") })));
        api.MapGet("/mdc/printer-provisioning", () => Locked(() => Json(new JObject
        {
            ["queues"] = new JArray(_state.Array("queues").Select(q => new JObject
            {
                ["id"] = q["id"],
                ["isOnline"] = string.Equals((string?)q["state"], "Online", StringComparison.OrdinalIgnoreCase),
                ["name"] = q["name"],
                ["printers"] = new JArray((q["drivers"] as JArray ?? []).Select(d => new JObject
                {
                    ["name"] = d["printerName"],
                    ["driverSetName"] = d["configuration"],
                    ["captures"] = new JArray(DriverCollection((string?)d["configuration"])?["captures"]?.Select(capture => new JObject
                    {
                        ["driverName"] = capture["driverName"],
                        ["hash"] = capture["hash"],
                        ["package"] = new JObject
                        {
                            ["hash"] = capture["package"]?["hash"],
                            ["platform"] = capture["package"]?["platform"],
                            ["type"] = capture["package"]?["type"],
                            ["version"] = capture["package"]?["version"],
                        },
                        ["platform"] = capture["package"]?["platform"],
                    }) ?? []),
                })),
            })),
        })));
    }

    private JObject? DriverCollection(string? name) =>
        _state.Array("driverStore").OfType<JObject>().FirstOrDefault(x => (string?)x["name"] == name);

    /// <summary>
    /// Reads a multipart upload: the JSON part (content type json, or no file name) is the
    /// description, the other part the file.
    /// </summary>
    private static async Task<(JObject? Description, byte[]? File)> ReadUploadAsync(HttpRequest request)
    {
        if (!MediaTypeHeaderValue.TryParse(request.ContentType, out var type) || type.Boundary.Length == 0)
        {
            return (null, null);
        }
        var reader = new MultipartReader(HeaderUtilities.RemoveQuotes(type.Boundary).Value!, request.Body);
        JObject? description = null;
        byte[]? file = null;
        while (await reader.ReadNextSectionAsync() is { } section)
        {
            using var stream = new MemoryStream();
            await section.Body.CopyToAsync(stream);
            var bytes = stream.ToArray();
            if (description == null && (section.ContentType?.Contains("json") == true || section.ContentDisposition?.Contains("filename") != true))
            {
                description = JObject.Parse(Encoding.UTF8.GetString(bytes));
            }
            else
            {
                file = bytes;
            }
        }
        return (description, file);
    }

    private void MapDriverStore(RouteGroupBuilder api)
    {
        api.MapGet("/mdc/driverStore", () => Locked(() => Json(_state.Array("driverStore"))));
        api.MapGet("/mdc/driverStore/files/{hash}", (string hash) => Locked(() =>
            _state.Files.TryGetValue(Uri.UnescapeDataString(hash), out var bytes)
                ? Results.Bytes(bytes, "application/octet-stream")
                : Error(404, "not_found", "No file with this hash.")));
        api.MapPost("/mdc/driverStore/packages", async (HttpContext c) =>
        {
            var (package, file) = await ReadUploadAsync(c.Request);
            return Locked(() =>
            {
                if ((string?)package?["hash"] is not { Length: > 0 } hash || file == null)
                {
                    return Error(400, "invalid_request", "A package description with a hash and a file are needed.");
                }
                _state.Files[hash] = file;
                return Results.Ok();
            });
        });
        api.MapPost("/mdc/driverStore/configurations", async (HttpContext c) =>
        {
            var (capture, file) = await ReadUploadAsync(c.Request);
            JArray store;
            lock (_state)
            {
                var name = (string?)capture?["profileName"];
                if ((string?)capture?["hash"] is not { Length: > 0 } hash || name == null || file == null)
                {
                    return Error(400, "invalid_request", "A capture with a name, a hash and a file are needed.");
                }
                if ((string?)capture["package"]?["hash"] is { } packageHash && !_state.Files.ContainsKey(packageHash))
                {
                    return Error(422, "unprocessable_entity", "The capture's driver package is not uploaded.");
                }
                _state.Files[hash] = file;
                if (DriverCollection(name) is not { } collection)
                {
                    collection = new JObject { ["name"] = name, ["captures"] = new JArray() };
                    _state.Array("driverStore").Add(collection);
                }
                var captures = (JArray)collection["captures"]!;
                captures.FirstOrDefault(x => (string?)x["hash"] == hash)?.Remove();
                captures.Add(capture);
                store = (JArray)_state.Array("driverStore").DeepClone();
            }
            await _hub.PublishAsync("driverStore.changed", store);
            return Results.Ok();
        });
    }

    private void MapControl(RouteGroupBuilder control)
    {
        control.MapGet("/state", () => Locked(() => Json(_state.Data)));
        control.MapGet("/clients", () => Json(_hub.Clients()));
        control.MapPost("/publish", async (HttpContext c) =>
        {
            var body = await ReadJsonAsync(c.Request);
            if ((string?)body?["topic"] is not { } topic)
            {
                return Error(400, "invalid_request", "A topic is needed.");
            }
            return Json(new JObject { ["delivered"] = await _hub.PublishAsync(topic, body["params"]) });
        });
        control.MapPost("/command", async (HttpContext c) =>
        {
            var body = await ReadJsonAsync(c.Request);
            if ((string?)body?["type"] is not { } type)
            {
                return Error(400, "invalid_request", "A command type is needed.");
            }
            var result = await _hub.SendCommandAsync((string?)body["clientId"], type, body["params"],
                PrintServerState.Int(body["keepAliveTimeout"]) ?? 30, PrintServerState.Int(body["executionTimeout"]) ?? 60);
            return result == null ? Error(404, "not_found", "No such client has said Hello.") : Json(result);
        });
        control.MapPost("/tokens/expire", async (HttpContext c) =>
        {
            var username = (string?)(await ReadJsonAsync(c.Request))?["username"];
            return Locked(() =>
            {
                var tokens = _state.AccessTokens.Values.Where(t => username == null || string.Equals((string?)t.User?["username"], username, StringComparison.OrdinalIgnoreCase)).ToList();
                tokens.ForEach(t => t.Expires = DateTime.MinValue);
                return Json(new JObject { ["expired"] = tokens.Count });
            });
        });
    }
}
