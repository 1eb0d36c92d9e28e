/*
 * Logs the exception with its stack trace unless it is, or derives from, the given type; in that
 * case only the formatted message is logged and the exception object is left out.
 */
using Microsoft.Extensions.Logging;
using System;

namespace DesktopClient.Shared.Extensions
{
    public static class LoggerExtensions
    {
        public static void LogStackTraceIfNotType<NonStackTraceExceptionType>(this ILogger logger, LogLevel logLevel, Exception ex, string template, params object[] args)
        {
            if (ex.GetType().IsAssignableTo(typeof(NonStackTraceExceptionType)))
            {
                logger.Log(logLevel, template, args);
            }
            else
            {
                logger.Log(logLevel, ex, template, args);
            }
        }
    }
}
