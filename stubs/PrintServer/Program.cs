// Stand-in for the print server and the central server, started as a program:
//   dotnet run --project stubs/PrintServer -- --port 5443 --seed stubs/PrintServer/seed.json [--cert-out server.crt]
using DesktopClient.Stubs.PrintServer;

var port = int.Parse(ArgValue("--port") ?? "5443");
var seed = ArgValue("--seed") ?? throw new ArgumentException("--seed <file> is required.");
await using var host = await PrintServerHost.StartAsync(seed, port, consoleLog: true);
if (ArgValue("--cert-out") is { } certOut)
{
    await File.WriteAllTextAsync(certOut, host.Certificate.ExportCertificatePem());
}
Console.WriteLine($"Print server stand-in listening on {host.BaseAddress} (certificate {host.Certificate.Thumbprint}). Ctrl+C stops it.");
await host.WaitForShutdownAsync();

string? ArgValue(string name) => args.SkipWhile(a => a != name).Skip(1).FirstOrDefault();
