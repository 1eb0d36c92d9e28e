/*
 * Turns the questions into a nested lookup from each question id to its field ids and their
 * values.
 */
using System.Collections.Generic;

namespace DesktopClient.Shared.RestApi.Models.Jobs
{
    public class Answers : Dictionary<object, Dictionary<object, object?>>
    {
        public Answers(List<Question> questions)
        {
            foreach (var question in questions)
            {
                Dictionary<object, object?> dialogAnswersDict = new Dictionary<object, object?>();
                foreach (var field in question.Fields!)
                {
                    // Add throws on a repeated or null field id, and the same holds for question
                    // ids below.
                    dialogAnswersDict.Add(field.Id!, field.Value);
                }
                this.Add(question.Id!, dialogAnswersDict);
            }
        }
    }
}
