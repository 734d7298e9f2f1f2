/*
 * Plain container for one statistics summary: answer counts, completed studies, and study time as
 * text.
 */
namespace Melrivik.Data.Models.ViewModels
{
    public class StatisticsModel
    {
        public string Name { get; set; }
        public int CorrectAnswersValue { get; set; }
        public int IncorrectAnswersValue { get; set; }
        public string StudyTimeValue { get; set; }
        public int CompletedStudiesValue { get; set; }

        public StatisticsModel() { }
    }
}
