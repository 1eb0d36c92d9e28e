using System.Diagnostics;

namespace DesktopClient.Tests.PrintMonitor;

/// <summary>
/// A raw queue on the local CUPS (started by .ci/run), created stopped so that submitted jobs stay pending.
/// </summary>
public sealed class CupsFixture : IDisposable
{
    public const string Queue = "LpmTestQueue";

    public CupsFixture()
    {
        Run("lpadmin", $"-p {Queue} -v file:///dev/null");
        Run("cupsaccept", Queue);
    }

    public uint SubmitJob(string file, bool held = false)
    {
        var output = Run("lp", $"-d {Queue} {(held ? "-H hold " : "")}{file}");
        // "request id is LpmTestQueue-12 (1 file(s))"
        return uint.Parse(output.Split($"{Queue}-")[1].Split(' ')[0]);
    }

    public static string Run(string command, string arguments)
    {
        using var process = Process.Start(new ProcessStartInfo(command, arguments) { RedirectStandardOutput = true, RedirectStandardError = true })!;
        var output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
        process.WaitForExit();
        Assert.True(process.ExitCode == 0, $"{command} {arguments}: {output}");
        return output;
    }

    public void Dispose() => Run("lpadmin", $"-x {Queue}");
}
