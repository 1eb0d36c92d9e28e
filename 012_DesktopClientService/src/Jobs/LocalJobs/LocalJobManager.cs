/*
 * Drains a queue of local print jobs in a background loop and drives each job through a saved
 * state machine: printer assignment, server-side job creation for rejected jobs, statistics
 * reporting and payment accounting, then deletion from storage. StartAsync must run first; it
 * reloads stored jobs into the queue so unfinished work resumes, and EnqueueLocalJob adds new
 * ones. Completed steps are written back through JobStorage, so a failure or a stop resumes at the
 * last saved state. A job whose step throws goes to the back of the queue and is retried after an
 * exponential backoff, with no retry limit.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DesktopClient.Service.Jobs.Storage;
using DesktopClient.Shared;
using DesktopClient.Shared.Configuration;
using DesktopClient.Shared.Extensions;
using DesktopClient.Shared.Models.Jobs;
using DesktopClient.Shared.Providers;
using DesktopClient.Shared.RestApi;
using DesktopClient.Shared.RestApi.Exceptions;
using DesktopClient.Shared.RestApi.Models;
using DesktopClient.Shared.RestApi.Models.Payments;
using DesktopClient.Shared.RestApi.Models.StatisticsModels;
using Microsoft.Extensions.Logging;
using Polly;
using Sellerex;
using Sellerex.Async;
using Sellerex.Extensions;

namespace DesktopClient.Service.Jobs.LocalJobs;

internal class LocalJobManager(
    ILogger<LocalJobManager> logger,
    CacheManager cacheManager,
    JobStorage jobStorage,
    RestClientApiV3PrintServer restApiV3,
    IHostnameProvider hostnameProvider,
    IServerConnectionMonitor serverConnectionMonitor)
    : IStartableService
{
    private readonly ILogger _logger = logger;

    private readonly JobStorage _jobStorage = jobStorage;

    private readonly RestClientApiV3PrintServer _restApiV3PrintServer = restApiV3;
    private readonly CacheManager _cacheManager = cacheManager;
    private readonly IHostnameProvider _hostnameProvider = hostnameProvider;
    private readonly IServerConnectionMonitor _serverConnectionMonitor = serverConnectionMonitor;

    /// <summary>
    /// Created by StartAsync and cancelled and disposed by StopAsync; its token, not the one passed
    /// to StartAsync, is what stops the background loop.
    /// </summary>
    private CancellationTokenSource _cancellationTokenSource;
    /// <summary>
    /// FIFO queue shared by EnqueueLocalJob, the background loop and its retry handler; StartAsync
    /// replaces it with one seeded from storage.
    /// </summary>
    private BlockingCollection<LocalJob> _pendingJobs = new();

    public Task StartAsync(CancellationToken ct)
    {
        _cancellationTokenSource = new CancellationTokenSource();
        // Seeds the queue with the stored jobs in the order storage returns them, so jobs left
        // unfinished by an earlier run continue from their saved state.
        _pendingJobs = new BlockingCollection<LocalJob>(new ConcurrentQueue<LocalJob>(_jobStorage.GetLocalJobs()));

        // Fire-and-forget: StartAsync returns at once while the loop runs on the thread pool until
        // the token is cancelled.
        _ = Task.Run(async () => { await MonitorPendingJobsAsync(_cancellationTokenSource.Token); }, ct);

        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken ct)
    {
        // A job interrupted by this stays in storage at its last saved state and is reloaded by
        // the next StartAsync.
        _cancellationTokenSource.Cancel();
        _cancellationTokenSource.Dispose();

        return Task.CompletedTask;
    }

    public void EnqueueLocalJob(LocalJob job)
    {
        // Only a brand-new job is stored here; a job that already has a state is queued without
        // being stored again.
        if (job.State == LocalJobState.Unknown)
        {
            job.State = LocalJobState.Created;
            _jobStorage.CreateJob(job);
        }

        _logger.LogDebug(
            "Local job added to the reporting queue. | Uuid={Uuid} | Sender={Sender}",
            job.Uuid,
            job.Sender);

        _pendingJobs.Add(job);
    }

    private async Task MonitorPendingJobsAsync(CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            LocalJob job = null;
            // Every exception except cancellation is caught and retried with no limit, waiting
            // with growing, jittered delays capped at two minutes.
            await Policy.Handle<Exception>(ex => ex is not OperationCanceledException)
                .WaitAndRetryForeverAsync(
                    WellKnownRetryStrategies.ExponentialBackoffWithJitterMax2Minutes,
                    (exception, timeout) =>
                    {
                        // Host-unavailable errors are expected while offline, so they are logged
                        // without the stack trace.
                        if (exception.IsHostUnavailableException())
                        {
                            _logger.LogWarning("Local job couldn't be created/accounted on the server side. We will try it later. | Error={Message}", exception.Message);
                        }
                        else
                        {
                            _logger.LogWarning(exception, "Local job couldn't be created/accounted on the server side. We will try it later. | Error={Message}", exception.Message);
                        }
                        // The failed job goes to the tail and the retried delegate takes the next
                        // job from the head, so one failing job does not hold up the others; if it
                        // is the only job, it is simply taken again after the delay.
                        _pendingJobs.Add(job);
                    })
                .ExecuteAsync(async ct =>
                {
                    // Blocks until a job is available; cancellation makes Take throw
                    // OperationCanceledException, which the policy does not handle, so it ends the
                    // loop.
                    job = _pendingJobs.Take(ct);
                    await CreateAndAccountJobAsync(job, ct).ConfigureAwait(false);
                }, ct)
                .ConfigureAwait(false);
        }
    }

    private async Task CreateAndAccountJobAsync(LocalJob job, CancellationToken ct)
    {
        // Each pass runs one step for the job's current state and loops until Finished; if
        // cancelled mid-way the job is neither deleted nor requeued and stays in storage.
        while (!ct.IsCancellationRequested)
        {
            switch (job.State)
            {
                case LocalJobState.Created:
                // Unknown is handled like Created, so a job with no state still starts at printer
                // assignment.
                case LocalJobState.Unknown:
                    await AssignPrinterIdAsync(job, ct).ConfigureAwait(false);
                    _jobStorage.UpdateJobMetadata(job);
                    break;

                // Reached only by rejected jobs; CreateLocalJobAsync sets Finished, so these skip
                // statistics and accounting.
                case LocalJobState.AssingPrinter:
                    await CreateLocalJobAsync(job, ct).ConfigureAwait(false);
                    _jobStorage.UpdateJobMetadata(job);
                    break;

                case LocalJobState.ServerIdAssigned:
                    // ReportStatistics saves the job itself on success; on a known server error it
                    // changes the job only in memory and the loop runs again.
                    await ReportStatistics(job, ct).ConfigureAwait(false);
                    break;

                case LocalJobState.Statistics:
                    // The job is marked Finished only when accounting was not cancelled, so a stop
                    // during payment leaves the job to resume its session at the next start.
                    await AccountJobAsync(job, ct);
                    ct.ThrowIfCancellationRequested();
                    job.State = LocalJobState.Finished;
                    _jobStorage.UpdateJobMetadata(job);
                    break;

                case LocalJobState.Finished:
                    // Finished is the only exit that removes the job from storage.
                    _jobStorage.DeleteJob(job);
                    return;
            }
        }
    }

    private async Task ReportStatistics(LocalJob job, CancellationToken ct)
    {
        try
        {
            var account = await GetAccountForStatisticsAsync(job, ct).ConfigureAwait(false);
            var statistics = new Statistics(job, account, _hostnameProvider.Hostname());

            _logger.LogDebug(
                "Reporting job statistics... | Uuid={Uuid} | Statistics={@Statistics}",
                job.Uuid,
                statistics);

            await _restApiV3PrintServer.ReportStatistics(statistics, ct).ConfigureAwait(false);

            job.State = LocalJobState.Statistics;
            _jobStorage.UpdateJobMetadata(job);
        }
        catch (PrinterNotFoundException)
        {
            _logger.LogError(
                "Statistics reporting failed. Printer unknown. | Uuid={JobId} | UserId={UserId} | Sender={Sender} | PrinterName={PrinterName}",
                job.Uuid, job.UserId, job.Sender, job.PrinterName);

            // We are resetting the printer for local jobs that are assigned to a specific printer. 
            job.Printer = null;
            // Sends the job back to printer assignment on the next pass; this change is not saved
            // until that step succeeds.
            job.State = LocalJobState.Created;
        }
        catch (UserNotFoundException)
        {
            _logger.LogError(
                "Statistics reporting failed. User unknown. | Uuid={JobId} | UserId={UserId} | Sender={Sender}",
                job.Uuid, job.UserId, job.Sender);

            // The state stays ServerIdAssigned, so the loop reports again; with UserId null
            // GetAccountForStatisticsAsync returns null, and with Sender also null AccountJobAsync
            // later finishes the job without charging.
            job.UserId = null;
            job.Sender = null;
        }
    }

    private async Task<Account> GetAccountForStatisticsAsync(LocalJob job, CancellationToken ct)
    {
        // Without a user or an account reference, statistics are reported with no account.
        if (job.UserId is null || string.IsNullOrEmpty(job.AccountReference))
        {
            return null;
        }

        if (job.AccountReference.StartsWith("costCenter.", StringComparison.InvariantCultureIgnoreCase))
        {
            // For "costCenter.17" the slice after the prefix is "17", so the account carries cost
            // center id 17; the prefix check ignores case.
            var costCenterId = job.AccountReference["costCenter.".Length..];
            return new Account(job.AccountReference, AccountType.CostCenter, int.Parse(costCenterId));
        }

        if (job.AccountReference.StartsWith("quota", StringComparison.InvariantCultureIgnoreCase))
        {
            return new Account(job.AccountReference, AccountType.Quota, null);
        }

        if (job.JobInfo is null)
        {
            // Without job statistics there are no counters to price, so the user payment account
            // has no amount.
            return new Account(job.AccountReference, AccountType.UserPayment, null);
        }

        // Prices the job from its statistics counters with the user's or sender's price list for
        // this printer.
        var amount = await CalculatePrice(job, job.JobInfo.ToPaymentCounters(), ct).ConfigureAwait(false);
        return new Account(job.AccountReference, AccountType.UserPayment, null,amount);
    }

    private async Task AssignPrinterIdAsync(LocalJob job, CancellationToken ct)
    {
        if (job.PrinterId is null)
        {
            // A direct IPP job with no printer id is finished at once and so deleted without
            // statistics or accounting.
            if (job.Source is LocalJobSource.DirectIpp)
            {
                job.State = LocalJobState.Finished;
                return;
            }

            // Only jobs without a printer id look the printer up; others keep their printer and go
            // straight to the acceptance check.
            job.Printer = await AssignLpmPrinterAsync(job, ct).ConfigureAwait(false);
        }

        // A job with no rejection reason, or Ok, counts as accepted and goes on to
        // statistics; any other reason takes the rejected-job path.
        job.State = job.ReasonForRejection is null or RejectReason.Ok
            ? LocalJobState.ServerIdAssigned
            : LocalJobState.AssingPrinter;
    }

    private async Task<Printer> AssignLpmPrinterAsync(LocalJob job, CancellationToken ct)
    {
        // A printer "Office" on host "ws01" is looked up as "Office@ws01", scoping local printers
        // by machine.
        var printerName = job.PrinterName + "@" + _hostnameProvider.Hostname();
        var printer = (await _restApiV3PrintServer.GetLocalPrinters(printerName, ct).ConfigureAwait(false))
            .Printers.FirstOrDefault();

        // When the server has no match, the printer is created so the job always gets one.
        if (printer is null)
        {
            _logger.LogInformation("Local print monitoring printer doesn't exist on print server. A print is going to be created. | Name={PrinterName}", printerName);
            printer = await _restApiV3PrintServer.CreatePrinter(new PrinterCreate(printerName), ct);
        }

        return printer;
    }

    private async Task CreateLocalJobAsync(LocalJob job, CancellationToken ct)
    {
        _logger.LogInformation(
            "Creating local job... | Uuid={Uuid}",
            job.Uuid);

        var info = await _restApiV3PrintServer.CreateLocalJob(job, ct).ConfigureAwait(false);
        job.ServerId = info.JobId;
        job.UserId = info.UserId;
        // The server ids are saved while the job is still in AssingPrinter; the Finished state is
        // saved by the caller right after.
        _jobStorage.UpdateJobMetadata(job);
        job.State = LocalJobState.Finished;

        _logger.LogInformation(
            "Local job created. | Uuid={Uuid} | ServerId={ServerId} | UserId={UserId}",
            job.Uuid,
            job.ServerId,
            job.UserId);
    }

    private async Task AccountJobAsync(LocalJob job, CancellationToken ct)
    {
        // Nothing to charge without an account reference or any user identity, so the job just
        // finishes.
        if (string.IsNullOrEmpty(job.AccountReference) || (job.Sender is null && job.UserId is null))
        {
            job.State = LocalJobState.Finished;
            return;
        }

        // A session loaded from storage is resumed, not rebuilt, so payments already made are not
        // repeated.
        if (job.PaymentSession is null)
        {
            // Skipped payments (no statistics, or a zero credit price) finish the job with no
            // session.
            var paymentResult = await InitPaymentAsync(job, ct);
            if (paymentResult is not PaymentInitializationResult.PaymentInitialized)
            {
                job.State = LocalJobState.Finished;
                return;
            }
        }

        while (!ct.IsCancellationRequested)
        {
            // Each pass does one server call and advances the session: start session, create
            // payments, commit payments, close session.
            switch (job.PaymentSession.State)
            {
                case SessionState.New:
                    _logger.LogDebug(
                        "Creating payment session... | Uuid={Uuid} | PayementSession={@PaymentSession}",
                        job.Uuid,
                        job.PaymentSession);
                    job.PaymentSession.Id =
                        (await _restApiV3PrintServer.StartPaymentSession<PaymentSessionResponse>(job.PaymentSession, ct)).Id;
                    job.PaymentSession.State = SessionState.Created;
                    break;

                case SessionState.Created:
                    // Creates one payment per pass, the first without a server id; once all have
                    // ids the session moves on.
                    var creatingPayment = job.PaymentSession.Payments.Find(x => x.Id is null);
                    if (creatingPayment is null)
                    {
                        job.PaymentSession.State = SessionState.PaymentCreated;
                        break;
                    }

                    _logger.LogDebug(
                        "Creating payment... | Uuid={Uuid} | Payment={@Payment}",
                        job.Uuid,
                        creatingPayment);
                    var paymentResponse = await _restApiV3PrintServer.CreatePayment(job.PaymentSession, creatingPayment, ct);
                    creatingPayment.Id = paymentResponse.Id;
                    break;

                case SessionState.PaymentCreated:
                    // Commits one payment per pass, the first not yet closed; once all are closed
                    // the session moves on.
                    var commitingPayment = job.PaymentSession.Payments.Find(x => x.Closed is null);
                    if (commitingPayment is null)
                    {
                        job.PaymentSession.State = SessionState.PaymentCommited;
                        break;
                    }

                    _logger.LogDebug(
                        "Commiting payment... | Uuid={Uuid} | PaymentId={PaymentId}",
                        job.Uuid,
                        commitingPayment.Id);
                    await _restApiV3PrintServer.CommitPayment(job.PaymentSession, commitingPayment, ct);
                    // Closed marks the payment as committed so a resumed session skips it; the
                    // stamp is local time.
                    commitingPayment.Closed = DateTime.Now;
                    break;

                case SessionState.PaymentCommited:
                    _logger.LogDebug(
                        "Finishing session... | Uuid={Uuid} | SessionId={SessionId}",
                        job.Uuid,
                        job.PaymentSession.Id);
                    // Commits the first payment once more to close the session, then saves and
                    // returns to the caller, which marks the job Finished.
                    await _restApiV3PrintServer.CommitPayment(job.PaymentSession, job.PaymentSession.Payments[0], ct);
                    job.PaymentSession.State = SessionState.PaymentAccounted;
                    _jobStorage.UpdateJobMetadata(job);
                    return;

                default:
                    // PaymentAccounted, for a stored session that was already complete, ends
                    // accounting at once.
                    return;
            }

            // Saving after every step lets a stop or failure resume the session at the step after
            // the last successful server call.
            _jobStorage.UpdateJobMetadata(job);

            if (ct.IsCancellationRequested)
            {
                break;
            }
        }
    }

    private async Task<PaymentInitializationResult> InitPaymentAsync(LocalJob job, CancellationToken ct = default)
    {
        // Without statistics there are no counters to charge, so payment is skipped.
        if (job.JobInfo is null)
        {
            _logger.LogDebug(
                "Skipping creating payment. The job doesn't contain information about job statistics. | Uuid={Uuid}",
                job.Uuid);
            return PaymentInitializationResult.SkipPayment;
        }

        var counters = job.JobInfo.ToPaymentCounters();
        Payment payment;
        var amount = await CalculatePrice(job, counters, ct).ConfigureAwait(false);

        // The check lowercases and matches anywhere in the reference, so "user.quotaA" also
        // becomes a quota payment, not only the prefixes GetAccountForStatisticsAsync checks.
        if (job.AccountReference.ToLower().ContainsAny("quota", "costcenter"))
        {
            payment = new QuotaPayment
            {
                Resources = new Resources
                {
                    Counters = counters,
                    Amount = amount,
                },
            };
        }
        else
        {
            // Only credit payments are skipped at a zero price; quota payments are made even at
            // zero, so their counters are still sent.
            if (amount.AlmostEqualTo(0))
            {
                _logger.LogDebug(
                    "Skipping creating payment. The price for the job is 0. | Uuid={Uuid}",
                    job.Uuid);
                return PaymentInitializationResult.SkipPayment;
            }

            payment = new CreditPayment
            {
                Amount = amount,
            };
        }

        // The session holds exactly one payment, which the close step in AccountJobAsync relies on
        // as its first entry.
        job.PaymentSession = new PaymentSession
        {
            Reference = job.AccountReference,
            Username = job.UserName,
            Payments = [payment],
        };
        return PaymentInitializationResult.PaymentInitialized;
    }

    private async Task<double> CalculatePrice(LocalJob job, int[] counters, CancellationToken ct)
    {
        PriceList priceList;
        // A known user id takes precedence; otherwise the price list is looked up by the sender
        // name.
        if (job.UserId is not null)
        {
            priceList = await _cacheManager.GetPriceListAsync(job.UserId.Value, job.PrinterId, ct);
        }
        else
        {
            priceList = await _cacheManager.GetPriceListAsync(job.Sender, job.PrinterId, ct);
        }
        return priceList.CalculatePrice(counters);
    }
}
