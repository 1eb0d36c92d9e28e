using Microsoft.Extensions.Configuration;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace DesktopClient.Shared.Configuration;

/// <summary>
/// Builds the application loggers: settings from the "Serilog" configuration section, the
/// console, and a daily rolling file in the "Logs" folder of the given data folder.
/// </summary>
public static class SerilogConfiguration
{
    private const string DefaultOutputTemplate = "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {ThreadId} {SourceContext} {Message:lj}{NewLine}{Exception}";

    private static readonly List<Logger> s_loggers = new();

    /// <param name="basePath">Folder of the executable, against which relative log paths are resolved.</param>
    /// <param name="dataPath">Data folder; the log goes to its "Logs" sub folder.</param>
    public static Serilog.ILogger CreateLogger(
        string basePath,
        IConfiguration configuration,
        string dataPath,
        string fileName,
        string outputTemplate = DefaultOutputTemplate,
        LogEventLevel minimumLevel = LogEventLevel.Verbose,
        Func<LogEvent, bool>? excludeMatcher = null,
        Func<LogEvent, bool>? includeMatcher = null)
    {
        var logFile = Path.Combine(basePath, dataPath, "Logs", fileName);

        var loggerConfiguration = new LoggerConfiguration()
            .MinimumLevel.Is(minimumLevel)
            .ReadFrom.Configuration(configuration)
            .Enrich.FromLogContext()
            .Enrich.WithThreadId()
            .WriteTo.Console(outputTemplate: outputTemplate)
            .WriteTo.File(
                logFile,
                outputTemplate: outputTemplate,
                fileSizeLimitBytes: 10485760,
                shared: true,
                rollingInterval: RollingInterval.Day,
                rollOnFileSizeLimit: true,
                retainedFileCountLimit: 7);

        if (excludeMatcher is not null)
        {
            loggerConfiguration.Filter.ByExcluding(excludeMatcher);
        }

        if (includeMatcher is not null)
        {
            loggerConfiguration.Filter.ByIncludingOnly(includeMatcher);
        }

        var logger = loggerConfiguration.CreateLogger();
        lock (s_loggers)
        {
            s_loggers.Add(logger);
        }

        return logger;
    }

    /// <summary>
    /// Flushes and closes every logger made by CreateLogger.
    /// </summary>
    public static void CloseAndFlushLog()
    {
        lock (s_loggers)
        {
            foreach (var logger in s_loggers)
            {
                logger.Dispose();
            }

            s_loggers.Clear();
        }

        Log.CloseAndFlush();
    }
}
