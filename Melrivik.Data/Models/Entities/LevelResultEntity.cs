/*
 * SQLite row for one finished learning session. The second constructor turns a LevelResultModel
 * into a row for a given user, gives it a new id and computes the percentage result. SendDate is
 * left null there.
 */
using System;
using static Melrivik.Data.Models.Enums;
using Melrivik.Data.Models.ViewModels;
using SQLite;

namespace Melrivik.Data.Models.Entities
{
    public class LevelResultEntity
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        public Guid SetId { get; set; }
        public LearnType LearnType { get; set; }
        public TimeSpan LevelTime { get; set; }
        public int CorrectAnswers { get; set; }
        public int IncorrectAnswers { get; set; }
        public float Result { get; set; }
        public int Scores { get; set; }
        public DateTime Date { get; set; }
        public DateTime? SendDate { get; set; }
        public Guid UserId { get; set; }
        public string SerializedProgress { get; set; }
        public string SetName { get; set; }

        /// <summary>
        /// sqlite-net needs a parameterless constructor to materialise rows read from the table.
        /// </summary>
        public LevelResultEntity()
        {
            
        }

        public LevelResultEntity(LevelResultModel levelResult, Guid userId)
        {
            Id = Guid.NewGuid();
            SetId = levelResult.SetId;
            LearnType = levelResult.LearnType;
            LevelTime = levelResult.LevelTime;
            CorrectAnswers = levelResult.CorrectAnswers;
            IncorrectAnswers = levelResult.IncorrectAnswers;
            // Computes the percentage from the counts already copied above. For example, 3 correct
            // and 1 incorrect give 3 / 4 * 100 = 75. The float cast avoids integer division, and
            // when both counts are zero the result is NaN.
            Result = CorrectAnswers / (float) (CorrectAnswers + IncorrectAnswers) * 100;
            Scores = levelResult.Scores;
            Date = levelResult.Date;
            UserId = userId;
            SerializedProgress = levelResult.SerializedProgress;
            SetName = levelResult.SetName;
        }
    }
}
