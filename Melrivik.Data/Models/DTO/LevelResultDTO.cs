/*
 * Transfers one finished learning session on a set: the learn type, elapsed time, correct and
 * incorrect answer counts, percentage result, scores and the time it was taken. SendDate is
 * nullable, and SetName travels alongside SetId. SerializedProgress holds session progress as a
 * single string.
 */
using System;
using static Melrivik.Data.Models.Enums;

namespace Melrivik.Data.Models.DTO
{
    public class LevelResultDTO
    {
        public Guid Id { get; set; }
        public Guid SetId { get; set; }
        public Guid UserId { get; set; }
        public LearnType LearnType { get; set; }
        public TimeSpan LevelTime { get; set; }
        public int CorrectAnswers { get; set; }
        public int IncorrectAnswers { get; set; }
        public float Result { get; set; }
        public int Scores { get; set; }
        public DateTime Date { get; set; }
        public DateTime? SendDate { get; set; }
        public string SerializedProgress { get; set; }
        public string SetName { get; set; }
    }
}
