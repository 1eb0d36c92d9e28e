/*
 * Pairs a job with the question currently shown for it and exposes the job, and the question's
 * name as title, to bindings. DisplayedQuestion can be replaced later and Title follows it; a null
 * question makes Title throw.
 */
using DesktopClient.Agent.Library.Window;
using DesktopClient.Shared.RestApi.Models.Jobs;
using Foundation;

namespace DesktopClient.Agent.Mac.ViewModels
{
    [Register (nameof(UserInteractionModel))]
    public class UserInteractionModel: NSObject, IViewModel
    {
        private readonly JobModel _job;

        public Question DisplayedQuestion { get; set; }
        
        [ExportExtended("Title")]
        public string Title => DisplayedQuestion.Name;
        
        [ExportExtended(nameof(Job))]
        public JobModel Job => _job;

        public UserInteractionModel(JobModel jobModel, Question question)
        {
            _job = jobModel;
            DisplayedQuestion = question;
        }
    }
}
