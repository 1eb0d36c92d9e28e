/*
 * Builds the statistics payload for one local job: the printer, the sending user, and a one-item
 * job list.
 */
using DesktopClient.Service.JobProcessor.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace DesktopClient.Shared.RestApi.Models.StatisticsModels
{
    public class Statistics
    {
        public Statistics(LocalJob job, Account account, string hostname)
        {
            // Reading .Value requires the job to have a printer id.
            PrinterId = job.PrinterId.Value;

            // A sender name is only sent when there is no user id, so exactly one of the two is
            // filled.
            User = new ()
            {
                FennoNoUserId = job.UserId,
                FennoNoUserName = job.UserId == null ? job.Sender : null
            };

            Jobs = new List<Job>()
            {
                new Job()
                {
                    // A new Guid is made on each construction, so building twice for the same job
                    // gives two different ids.
                    Id = Guid.NewGuid(),
                    ProjectId = job.ProjectId,
                    Type = "print",
                    StartDate = job.Created,
                    EndDate = job.Created,
                    FennoNoId = job.ServerId,
                    Name = job.Name,
                    ReleaseOptions = job.JobInfo != null ? new ReleaseOptions(job.JobInfo) : null,
                    Size = job.Size,
                    Counters = job.JobInfo.ToStatisticsCounters(),
                    ReasonForRejection = job.ReasonForRejection,
                    Account = account,
                    Client = hostname,
                }
            };
        }

        /// <summary>
        /// Required.Always makes Newtonsoft throw when this object is serialized with User or Jobs
        /// set to null.
        /// </summary>
        [JsonProperty("printerId", Required = Required.Always)]
        public int PrinterId { get; set; }

        [JsonProperty("user", Required = Required.Always)]
        public User User { get; set; }

        [JsonProperty("jobs", Required = Required.Always)]
        public List<Job> Jobs { get; set; }
    }
}
