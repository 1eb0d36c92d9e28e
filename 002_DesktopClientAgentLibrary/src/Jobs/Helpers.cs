/*
 * Static checks that decide whether a job needs the user to choose a payment account or a project,
 * and try-methods that pick one automatically when there is at most one candidate. Accounts whose
 * limit is reached never count as candidates. The overloads that take queues also require the
 * job's queue to ask for that interaction. They index the dictionary by job.QueueId, so a missing
 * key throws KeyNotFoundException.
 */
using System.Collections.Generic;
using System.Linq;
using DesktopClient.Agent.Library.ViewModels;
using DesktopClient.Shared.RestApi.Models;
using DesktopClient.Shared.RestApi.Models.Jobs;

namespace DesktopClient.Agent.Library.Jobs
{
    public static class Helpers
    {
        public static bool NeedAccountSelection(Job job, System.Collections.Generic.Dictionary<int, Queue> queues, System.Collections.Generic.List<IAccountViewModel> accounts)
        {
            if (queues[job.QueueId].Client.Interaction.PaymentAccount && job.PaymentAccount == null)
            {
                // Only accounts still under their limit count. Example: three accounts with one at
                // its limit leave two, so selection is needed, while one or zero usable accounts
                // needs none.
                return accounts.Count(account => !account.IsLimitReached) > 1;
            }

            return false;
        }

        public static bool NeedAccountSelection(Job job, List<IAccountViewModel> accounts)
        {
            if (job.PaymentAccount == null)
            {
                return accounts.Count(account => !account.IsLimitReached) > 1;
            }

            return false;
        }

        public static bool NeedProjectSelection(Job job, IEnumerable<Project> projects)
        {
            return job.Project == null && projects.Count() > 1;
        }

        public static bool NeedProjectSelection(Job job, Dictionary<int, Queue> queues, IEnumerable<Project> projects)
        {
            return queues[job.QueueId].Client.Interaction.Project && job.Project == null && projects.Count() > 1;
        }

        public static bool TryAutoPaymentAccountSelect(Job job, IEnumerable<IAccountViewModel> accounts, out string accountReference)
        {
            accountReference = null;

            IEnumerable<IAccountViewModel> availableAccounts = accounts.Where(x => !x.IsLimitReached);

            // With zero usable accounts this still returns true, and accountReference stays null.
            if (availableAccounts.Count() > 1)
            {
                return false;
            }

            accountReference = availableAccounts.FirstOrDefault()?.Reference;
            return true;
        }

        /// <summary>
        /// When projects are disabled, no project is picked, so projectId
        /// stays null while the method still returns true.
        /// </summary>
        internal static bool TryAutoProjectSelect(Job job, IEnumerable<Project> projects, bool projectsEnabled, out int? projectId)
        {
            projectId = default;

            // The count runs before projectsEnabled is checked, so more than one project fails
            // auto-selection even when projects are disabled.
            if (projects.Count() > 1)
            {
                return false;
            }

            if (!projectsEnabled)
            {
                return true;
            }

            projectId = projects.FirstOrDefault()?.Id;
            return true;
        }
    }
}
