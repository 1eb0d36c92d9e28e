using System.Collections.Generic;

using DesktopClient.Ipc.Common;
using DesktopClient.Shared.RestApi.Models;

namespace DesktopClient.Service;

internal static class TranslationsConstants
{
    /// <summary>
    /// Every reject reason shares one title key and differs only in the body key; None maps to the
    /// "no information" body. A RejectReason missing here makes an indexer lookup throw
    /// KeyNotFoundException.
    /// </summary>
    internal static readonly Dictionary<RejectReason, TitleBody> RejectReason2TranslationKey =
        new()
        {
            {
                RejectReason.IsColor, new TitleBody("Notification.JobCantBePrinted.Title",
                    "Notification.JobCantBePrinted.IsColor")
            },
            {
                RejectReason.IsSimplex, new TitleBody("Notification.JobCantBePrinted.Title",
                    "Notification.JobCantBePrinted.IsSimplex")
            },
            {
                RejectReason.CanceledByUser, new TitleBody("Notification.JobCantBePrinted.Title",
                    "Notification.JobCantBePrinted.CanceledByUser")
            },
            {
                RejectReason.InsufficientCredit, new TitleBody("Notification.JobCantBePrinted.Title",
                    "Notification.JobCantBePrinted.InsufficientCredit")
            },
            {
                RejectReason.InsufficientQuota, new TitleBody("Notification.JobCantBePrinted.Title",
                    "Notification.JobCantBePrinted.InsufficientQuota")
            },
            {
                RejectReason.InsufficientCreditAndQuota, new TitleBody("Notification.JobCantBePrinted.Title",
                    "Notification.JobCantBePrinted.InsufficientCreditAndQuota")
            },
            {
                RejectReason.OfflinePrintingNotSupported, new TitleBody("Notification.JobCantBePrinted.Title",
                    "Notification.JobCantBePrinted.OfflinePrintingNotSupported")
            },
            {
                RejectReason.None, new TitleBody("Notification.JobCantBePrinted.Title",
                    "Notification.JobCantBePrinted.NoInformation")
            }
        };
}
