using System.Diagnostics;

namespace Sellerex.Utils;

/// <summary>
/// Runs a program and collects its output. The arguments are passed as given, joined by spaces, so
/// callers quote them themselves.
/// </summary>
public static class CommandExecutor
{
    public static CommandExecutionResult Execute(string fileName, TimeSpan timeout, params string[] arguments)
    {
        return ExecuteAsync(fileName, timeout, arguments).GetAwaiter().GetResult();
    }

    public static async Task<CommandExecutionResult> ExecuteAsync(string fileName, TimeSpan timeout, params string[] arguments)
    {
        var startInfo = new ProcessStartInfo(fileName, string.Join(" ", arguments))
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            CreateNoWindow = true
        };

        using var process = new Process { StartInfo = startInfo };
        try
        {
            process.Start();
        }
        catch (Exception ex)
        {
            return new CommandExecutionResult(fileName, null, string.Empty, null, ex.Message);
        }

        var output = process.StandardOutput.ReadToEndAsync();
        var error = process.StandardError.ReadToEndAsync();
        using var cts = new CancellationTokenSource(timeout);
        try
        {
            await process.WaitForExitAsync(cts.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            process.Kill(true);
            await process.WaitForExitAsync().ConfigureAwait(false);
            return new CommandExecutionResult(fileName, null, await output.ConfigureAwait(false), await error.ConfigureAwait(false),
                $"The process did not exit within {timeout}.");
        }

        return new CommandExecutionResult(fileName, process.ExitCode, await output.ConfigureAwait(false), await error.ConfigureAwait(false), null);
    }
}

public sealed class CommandExecutionResult
{
    private readonly string _fileName;

    public CommandExecutionResult(string fileName, int? exitCode, string standardOutput, string? standardError, string? exceptionMessage)
    {
        _fileName = fileName;
        ExitCode = exitCode;
        StandardOutput = standardOutput;
        StandardError = standardError;
        ExceptionMessage = exceptionMessage;
    }

    /// <summary>
    /// Null when the process did not start or did not exit in time.
    /// </summary>
    public int? ExitCode { get; }

    public string StandardOutput { get; }

    /// <summary>
    /// Null when the process did not start.
    /// </summary>
    public string? StandardError { get; }

    public string? ExceptionMessage { get; }

    public bool Success => ExitCode == 0 && ExceptionMessage is null;

    public void EnsureSuccessResult()
    {
        if (!Success)
        {
            throw new InvalidOperationException(
                $"Command '{_fileName}' failed. ExitCode={ExitCode?.ToString() ?? "none"} Error={StandardError ?? ExceptionMessage}");
        }
    }
}

/// <summary>
/// Calls the handler on the reporting thread, unlike <see cref="Progress{T}"/>.
/// </summary>
public sealed class BasicProgress<T> : IProgress<T>
{
    private readonly Action<T> _handler;

    public BasicProgress(Action<T> handler)
    {
        _handler = handler;
    }

    public void Report(T value) => _handler(value);
}
