/*
 * Wraps a job as a selectable list row and copies counts, colour, paper, duplex, copies and price
 * from either a REST job or a BaseJob. Equality and hashing rest on Id alone, so two rows for the
 * same job id count as the same item in collections.
 */
using System;
using DesktopClient.Agent.Library.Services.Operations;
using DesktopClient.Shared.Exceptions;
using DesktopClient.Shared.RestApi.Models.Jobs;

namespace DesktopClient.Agent.Library.ViewModels
{
    public class JobViewModel : NotifyPropertyModel, IListItemView
    {
        private bool _selected;

        public Shared.RestApi.Models.Jobs.Job JobItem { get; }

        public int Id { get; }

        public string Details { get; }
        public string Name { get; }
        public bool Selected
        {
            get => _selected;
            set => SetValue(ref _selected, value);
        }

        public bool Color { get; }

        public int PageCounts { get; }

        public Service.JobProcessor.Models.Paper Paper { get; }

        public bool? Duplex { get; }

        public int Copies { get; }

        public string Price { get; }

        public JobViewModel(Shared.RestApi.Models.Jobs.Job job, AccountFormatter accountFormatter)
        {
            JobItem = job;

            Id = job.Id;

            Name = job.Name;
            // When the job has no PriceRange, Price is an empty string, not null.
            Price = job.PriceRange != null ? accountFormatter.FormatRange(job.PriceRange) : string.Empty;
            PageCounts = job.PageCount ?? 0;
            Color = job.Color;
            Paper = job.Paper;
            // A missing duplex value becomes false, so this constructor never leaves Duplex null.
            Duplex = job.Duplex ?? false;
            Copies = job.Copies;
            JobItem = job;
        }

        /// <summary>
        /// This constructor sets neither Id, JobItem nor Price, so Id stays 0 and every row built
        /// this way is equal to any other row whose Id is 0.
        /// </summary>
        public JobViewModel(Shared.Models.Jobs.BaseJob job)
        {
            Name = job.Name;
            // Pages are the sum of colour and mono counts, for example 3 colour plus 5 mono gives
            // 8, and a missing JobInfo gives 0.
            PageCounts = (job.JobInfo?.ColorCount ?? 0) + (job.JobInfo?.MonoCount ?? 0);
            Color = job.JobInfo?.Color ?? true;
            Paper = job.JobInfo?.Paper ?? Service.JobProcessor.Models.Paper.OtherSize;
            // Any non-zero Duplex value maps to true; a missing JobInfo yields null, which is also
            // not equal to 0, so it maps to true as well.
            Duplex = job.JobInfo?.Duplex != 0;
            Copies = job.JobInfo?.Copies ?? 1;
        }

        public override bool Equals(object obj)
        {
            return obj is JobViewModel viewModel &&
                   viewModel.Id == Id;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Id);
        }
    }
}
