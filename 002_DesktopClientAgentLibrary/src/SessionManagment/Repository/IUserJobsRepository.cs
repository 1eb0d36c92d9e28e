/*
 * User job store. Read jobs with GetJobs, reload them with RefreshJobs, and delete one, several or
 * all of them. Print selected or all jobs against an optional project id and an account reference.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DesktopClient.Shared.RestApi.Models.Jobs;
using Sellerex.Async;

namespace DesktopClient.Agent.Library.SessionManagment.Repository;

public interface IUserJobsRepository
{
    /// <summary>
    /// JobsRefreshing takes an async handler, while JobsChanged passes the job sequence.
    /// </summary>
    event AsyncEventHandler JobsRefreshing;
    event EventHandler<IEnumerable<Job>> JobsChanged;
    Task<int> Delete(IEnumerable<Job> jobs);
    Task Delete(Job job);
    Task<int> DeleteAll();
    IEnumerable<Job> GetJobs();
    /// <summary>
    /// Print, PrintAll and ProcessScript each return the script interactions the jobs produce;
    /// ProcessScript takes Answers for one job.
    /// </summary>
    Task<JobScriptInteractionCollection> Print(IEnumerable<Job> jobs, int? projectId, string accountReference, CancellationToken ct = default);
    Task<JobScriptInteractionCollection> PrintAll(int? projectId, string accountReference);
    Task<JobScriptInteractionCollection> ProcessScript(Job job, Answers answer);
    Task RefreshJobs(CancellationToken ct = default);
}
