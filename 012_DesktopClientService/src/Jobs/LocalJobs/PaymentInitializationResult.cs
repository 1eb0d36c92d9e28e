/*
 * Outcome of starting payment for a local job: skipped or initialized.
 */
namespace DesktopClient.Service.Jobs.LocalJobs
{
    internal enum PaymentInitializationResult
    {
        SkipPayment,
        PaymentInitialized
    }
}
