/*
 * Adapts an ILogger to IIdentityLogger, the logging interface taken by the identity libraries.
 * IsEnabled maps each EventLogLevel to the matching ILogger level check. Log writes the entry's
 * message at the mapped level.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Abstractions;

namespace DesktopClient.Agent.Win.Providers.Authentication.EntraId;

public record IdentityLogger(
   ILogger<IdentityLogger> Logger,
   IOptions<EntraIdOptions> Options
   ) : IIdentityLogger
{
   /// <summary>
   /// LogAlways is gated by the VerboseLogging option, not by the logger's configured level.
   /// Verbose maps to Debug, and any unlisted level reports disabled.
   /// </summary>
   public bool IsEnabled(EventLogLevel eventLogLevel)
      => eventLogLevel switch
      {
         EventLogLevel.LogAlways => Options.Value.VerboseLogging,
         EventLogLevel.Critical => Logger.IsEnabled(LogLevel.Critical),
         EventLogLevel.Error => Logger.IsEnabled(LogLevel.Error),
         EventLogLevel.Warning => Logger.IsEnabled(LogLevel.Warning),
         EventLogLevel.Informational => Logger.IsEnabled(LogLevel.Information),
         EventLogLevel.Verbose => Logger.IsEnabled(LogLevel.Debug),
         _ => false,
      };

   public void Log(LogEntry entry)
   {
      var message = entry.Message;

      switch (entry.EventLogLevel)
      {
         case EventLogLevel.Critical:
            Logger.LogCritical(message);
            break;
         case EventLogLevel.Error:
            Logger.LogError(message);
            break;
         case EventLogLevel.Warning:
            Logger.LogWarning(message);
            break;
         case EventLogLevel.Informational:
            Logger.LogInformation(message);
            break;
         case EventLogLevel.Verbose:
            Logger.LogDebug(message);
            break;
         // LogAlways and unlisted levels are written as Information. Log itself does not consult
         // IsEnabled.
         default:
            Logger.LogInformation(message);
            break;
      }
   }
}
