/*
 * Maps each job RejectReason to the title and body translation keys for the notification shown
 * when a job can't be printed.
 */
using System.Collections.Generic;

using DesktopClient.Ipc.Common;
using DesktopClient.Shared.RestApi.Models;

namespace DesktopClient.Service;

/// <summary>
/// The readonly modifier fixes only the dictionary reference, so entries can still be added or
/// replaced at runtime. TitleBody is a struct, so reading an entry returns a copy, and setting
/// Title on that copy leaves the map unchanged. A reason with no entry makes the indexer throw
/// KeyNotFoundException, while TryGetValue returns false instead.
/// </summary>
internal static class TranslationsConstants
{
    /// <summary>
    /// Every reject reason shares one title key and differs only in the body key; None and the
    /// reasons without their own text map to the "no information" body.
    /// </summary>
    internal static readonly Dictionary<RejectReason, TitleBody> RejectReason2TranslationKey =
        new()
        {
            {
                RejectReason.NotAllowedColorPrintsByPolicy, new TitleBody("Notification.JobCantBePrinted.Title",
                    "Notification.JobCantBePrinted.IsColor")
            },
            {
                RejectReason.NotAllowedSimplexPrintsByPolicy, new TitleBody("Notification.JobCantBePrinted.Title",
                    "Notification.JobCantBePrinted.IsSimplex")
            },
            {
                RejectReason.CanceledByUser, new TitleBody("Notification.JobCantBePrinted.Title",
                    "Notification.JobCantBePrinted.CanceledByUser")
            },
            {
                RejectReason.NotEnoughCreditOnAccount, new TitleBody("Notification.JobCantBePrinted.Title",
                    "Notification.JobCantBePrinted.InsufficientCredit")
            },
            {
                RejectReason.NotEnoughQuotaOnAccount, new TitleBody("Notification.JobCantBePrinted.Title",
                    "Notification.JobCantBePrinted.InsufficientQuota")
            },
            {
                RejectReason.NotEnoughQuotaOnCreditAccount, new TitleBody("Notification.JobCantBePrinted.Title",
                    "Notification.JobCantBePrinted.InsufficientCreditAndQuota")
            },
            {
                RejectReason.OfflineNotSupported, new TitleBody("Notification.JobCantBePrinted.Title",
                    "Notification.JobCantBePrinted.OfflinePrintingNotSupported")
            },
            {
                RejectReason.None, new TitleBody("Notification.JobCantBePrinted.Title",
                    "Notification.JobCantBePrinted.NoInformation")
            },
            { RejectReason.Unknown, new TitleBody("Notification.JobCantBePrinted.Title", "Notification.JobCantBePrinted.NoInformation") },
            { RejectReason.UserDidNotLogin, new TitleBody("Notification.JobCantBePrinted.Title", "Notification.JobCantBePrinted.NoInformation") },
            { RejectReason.UserInteractionRequired, new TitleBody("Notification.JobCantBePrinted.Title", "Notification.JobCantBePrinted.NoInformation") },
            { RejectReason.FallbackPrinterTimeout, new TitleBody("Notification.JobCantBePrinted.Title", "Notification.JobCantBePrinted.NoInformation") }
        };
}
