/*
 * Shorthand checks that each compare a JobState with one value and return true only for exactly
 * that state.
 */
using DesktopClient.Shared.RestApi.Models.Jobs;

namespace DesktopClient.Shared.Extensions
{
    public static class JobStateExtensions
    {
        public static bool IsPaused(this JobState jobState) => jobState == JobState.Paused;

        public static bool IsReady(this JobState jobState) => jobState == JobState.Ready;

        public static bool IsCanceled(this JobState jobState) => jobState == JobState.Canceled;
    }
}
