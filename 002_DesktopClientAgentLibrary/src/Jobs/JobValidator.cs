/*
 * Checks a job before it is released and returns a ValidationResult that either rejects it with a
 * reason, marks it Ok, or flags that the user must choose an account or project. ValidateJob first
 * ensures a connection and refreshes accounts, projects and the price list. Any failure in that
 * step switches to offline mode, where the release conditions alone can end validation. After that
 * it checks user policies, recomputes the job price on the job itself, converts accounts against
 * that job and rejects when all of them are over their limits. Finally it tries to pick the
 * account and project automatically.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using DesktopClient.Agent.Library.Services;
using DesktopClient.Agent.Library.Services.Connection;
using DesktopClient.Agent.Library.SessionManagment;
using DesktopClient.Agent.Library.ViewModels;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.RestApi.Models;
using DesktopClient.Shared.RestApi.Models.Jobs;
using DesktopClient.Shared.RestApi.Models.ServerConfig;

namespace DesktopClient.Agent.Library.Jobs
{
    /// <summary>
    /// A null RejectReason with InteractionNeeded true means the job waits for the user. Ok is set
    /// only when nothing needs choosing.
    /// </summary>
    public struct ValidationResult
    {
        public bool InteractionNeeded { get; set; }

        public int? ProjectId { get; set; }

        public string AccountType { get; set; }

        public string AccountReference { get; set; }

        public RejectReason? RejectReason { get; set; }
    }

    internal class JobValidator
    {
        private readonly ILogger _logger;
        private readonly AccountConvertor _accountConvertor;
        private readonly ServerConfigService _serverConfigService;
        private readonly ConnectionService _connectionService;
        private readonly UserSessionManager _userSessionManager;


        public JobValidator(
            ILogger<JobValidator> logger,
            ConnectionService connectionService,
            UserSessionManager userSessionManager,
            AccountConvertor accountConvertor,
            ServerConfigService serverConfigService)
        {
            _logger = logger;
            _accountConvertor = accountConvertor;
            _connectionService = connectionService;
            _userSessionManager = userSessionManager;
            _serverConfigService = serverConfigService;
        }

#pragma warning disable CA1031 // Do not catch general exception types
        public async Task<ValidationResult> ValidateJob(Job job, ReleaseConditions releaseConditions, CancellationToken ct = default)
        {
            bool isOnline = false;
            var userSession = _userSessionManager.UserSession;

            try
            {
                await _connectionService.EnsureConnectedStateAsync();
                // A job counts as online only after the connection is ensured and a session
                // exists. Without a session the job goes through the offline rules even when
                // connected.
                isOnline = userSession != null;

                if (userSession != null)
                {
                    // The three refreshes run in parallel. An exception from any of them is caught
                    // below and switches the job to offline mode.
                    await Task.WhenAll(
                            userSession.AccountsRepository.UpdateAsync(ct),
                            userSession.ProjectsRepository.UpdateAsync(ct),
                            userSession.UpdatePriceListAsync(ct))
                        .ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                // The reset is needed because isOnline may already be true when one of the
                // refreshes fails.
                isOnline = false;
                _logger.LogWarning("Accounts and projects couldn't be updated, working in offline mode. | Error={Message}", ex.Message);
            }

            var result = new ValidationResult();

            if (!isOnline)
            {
                // ValidateOfflineRules returns false for every reason it sets, including Ok. So
                // NoUserInteraction returns an Ok result here without checking policies, price or
                // accounts.
                if (!ValidateOfflineRules(releaseConditions, userSession, out var rejectReason))
                {
                    result.RejectReason = rejectReason;
                    return result;
                }
            }

            // Reached online with a session, or offline when the offline rules set no reason. With
            // no session under such a release condition, this throws.
            if (userSession == null)
            {
                throw new InvalidOperationException("User session must be active to validate local job.");
            }

            var user = userSession.User;

            if (!ValidatePolicies(job, userSession, out var policyReject))
            {
                result.RejectReason = policyReject;
                return result;
            }

            var config = _serverConfigService.ServerConfig;

            // The price is written to the job before the accounts are converted against that same
            // job.
            PriceCalculator.UpdateJobPrice(_logger, job, user.PriceList);

            // This is a deferred query, so ConvertAccount runs again on every enumeration: up to
            // four times in ValidateAccountLimits and once more in CalcInteractionNeeded.
            var accounts = userSession.AccountsRepository.Accounts
                .Select(account => _accountConvertor.ConvertAccount(account, job));

            if (!ValidateAccountLimits(accounts, out var reason))
            {
                result.RejectReason = reason;
                return result;
            }

            CalcInteractionNeeded(job, accounts, userSession.ProjectsRepository.Projects, config, ref result);

            if (!result.InteractionNeeded)
            {
                result.RejectReason = Shared.RestApi.Models.RejectReason.Ok;
            }

            return result;
        }

        /// <summary>
        /// Both auto-selections always run, so one value is filled even when the other needs the
        /// user. Example: one usable account and two projects give AccountReference set, ProjectId
        /// null and InteractionNeeded true.
        /// </summary>
        private static void CalcInteractionNeeded(Job job, IEnumerable<AccountViewModel> accounts, IEnumerable<Project> projects, ServerConfig serverConfig, ref ValidationResult result)
        {
            var acc = accounts.ToList();

            bool isInteractionNeeded = !Helpers.TryAutoPaymentAccountSelect(job, acc, out string accountRef);
            isInteractionNeeded |= !Helpers.TryAutoProjectSelect(job, projects, serverConfig.Projects.Enabled, out int? projectId);

            result.AccountReference = accountRef;
            result.ProjectId = projectId;
            result.InteractionNeeded = isInteractionNeeded;
        }

        /// <summary>
        /// Rejects only when there is at least one account and every one has reached its limit; an
        /// empty sequence passes. The reason depends on the account types: all credit, none credit,
        /// or a mix. Example: a credit account and a quota account both at their limits give
        /// NotEnoughQuotaOnCreditAccount.
        /// </summary>
        private bool ValidateAccountLimits(IEnumerable<AccountViewModel> accounts, out RejectReason? rejectReason)
        {
            rejectReason = default;

            if (accounts.Any())
            {
                if (accounts.All(account => account.IsLimitReached))
                {
                    if (accounts.All(account => account.Type == "credit"))
                    {
                        _logger.LogWarning("All accounts types are credit and reached their limits.");
                        rejectReason = Shared.RestApi.Models.RejectReason.NotEnoughCreditOnAccount;
                    }
                    else if (accounts.All(account => account.Type != "credit"))
                    {
                        _logger.LogWarning("All accounts types are quota and reached their limits.");
                        rejectReason = Shared.RestApi.Models.RejectReason.NotEnoughQuotaOnAccount;
                    }
                    else
                    {
                        _logger.LogWarning("All credit and quota accounts reached their limits.");
                        rejectReason = Shared.RestApi.Models.RejectReason.NotEnoughQuotaOnCreditAccount;
                    }
                }
            }

            return !rejectReason.HasValue;
        }

        /// <summary>
        /// Any reason set here makes the method return false, including Ok. Authenticated with a
        /// session, or any release condition not listed, leaves the reason null so validation
        /// continues.
        /// </summary>
        private bool ValidateOfflineRules(ReleaseConditions releaseConditions, UserSession userSession, out RejectReason? rejectReason)
        {
            rejectReason = default;

            if (releaseConditions == ReleaseConditions.NoUserInteraction)
            {
                _logger.LogInformation("The job is printed without user interaction in offline mode and release conditions {ReleaseConditions}.", releaseConditions);
                rejectReason = Shared.RestApi.Models.RejectReason.Ok;
            }
            else if (releaseConditions == ReleaseConditions.Online)
            {
                _logger.LogWarning("Offline mode is not supported for release conditions {ReleaseConditions}.", releaseConditions);
                rejectReason = Shared.RestApi.Models.RejectReason.OfflineNotSupported;
            }
            else if (releaseConditions == ReleaseConditions.Authenticated && userSession == null)
            {
                _logger.LogWarning("Restricted mode is supported only for logged users.");
                rejectReason = Shared.RestApi.Models.RejectReason.UserInteractionRequired;
            }

            return !rejectReason.HasValue;
        }

        /// <summary>
        /// The checks run in order and the first match wins: missing policies, forced black and
        /// white with a color job, forced duplex with a job that is explicitly simplex, then
        /// missing accounts or price list. A null JobInfo passes both print-mode checks, because
        /// null is neither equal to true nor equal to false.
        /// </summary>
        private bool ValidatePolicies(Job job, UserSession userSession, out RejectReason? rejectReason)
        {
            rejectReason = default;

            if (userSession.User.Policies == null)
            {
                _logger.LogWarning("Don't have information about user policies.");
                rejectReason = Shared.RestApi.Models.RejectReason.UserInteractionRequired;
            }
            else
            {
                if (userSession.User.Policies.ForceBW && job.JobInfo?.Color == true)
                {
                    _logger.LogWarning("User policy is force black and white, but there are some color pages.");
                    rejectReason = Shared.RestApi.Models.RejectReason.NotAllowedColorPrintsByPolicy;
                }
                else if (userSession.User.Policies.ForceDuplex && job.JobInfo?.IsDuplex == false)
                {
                    _logger.LogWarning("User policy is force duplex, but the job is in simplex mode.");
                    rejectReason = Shared.RestApi.Models.RejectReason.NotAllowedSimplexPrintsByPolicy;
                }
                else if (userSession.AccountsRepository.Accounts == null || userSession.User.PriceList == null)
                {
                    _logger.LogWarning("Don't have information about accounts or pricelist.");
                    rejectReason = Shared.RestApi.Models.RejectReason.UserInteractionRequired;
                }
            }

            return !rejectReason.HasValue;
        }
    }
}
