/*
 * Extends LevelResultEntity with a CategoryId. The copy constructor takes the set, time, score,
 * progress and answer counts from a LevelResultStatisticModel; fields it does not copy, such as
 * LearnType, Date and CategoryId, keep their defaults.
 */
using Melrivik.Data.Models.Entities;
using System;

namespace Melrivik.Data.Models.ViewModels
{
    public class LevelResultModel : LevelResultEntity
    {
        public Guid CategoryId { get; set; }

        public LevelResultModel() { }

        public LevelResultModel(LevelResultStatisticModel model)
        {
            SetId = model.SetId;
            SetName = model.SetName;
            LevelTime = model.LevelTime;
            Scores = model.Scores;
            SerializedProgress = model.SerializedProgress;
            CorrectAnswers = model.CorrectAnswers;
            IncorrectAnswers = model.IncorrectAnswers;
        }
    }
}
