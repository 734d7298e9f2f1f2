/*
 * Builds one entry of a results list from a LevelResultEntity. It copies scores, counts, time and
 * progress, formats the clock time and the result, and keeps the caller's colour as ResultColor.
 * SetIcon then derives an icon and a separate Color from the learn type.
 */
using Melrivik.Data.Models.Entities;
using static Melrivik.Data.Models.Enums;
using MvvmCross.ViewModels;
using System;
using System.Drawing;

namespace Melrivik.Data.Models.ViewModels
{
    public class LevelResultStatisticModel : MvxViewModel
    {
        public Guid SetId { get; set; }
        public string Icon { get; set; }
        public string Time { get; set; }
        public string ResultText { get; set; }
        public string SetName { get; set; }
        public string SerializedProgress { get; set; }
        public DateTime Date { get; set; }
        public TimeSpan LevelTime { get; set; }
        public int Scores { get; set; }
        public int CorrectAnswers { get; set; }
        public int IncorrectAnswers { get; set; }
        public Color ResultColor { get; set; }
        public Color Color { get; set; }
        public LearnType LearnType { get; set; }

        public LevelResultStatisticModel(LevelResultEntity entity, Color color)
        {
            SetId = entity.SetId;
            LearnType = entity.LearnType;
            // Uses only the hour and minute of the result's date, each padded to two digits on a
            // 24-hour clock, such as 14:05. The full value stays in Date.
            Time = $"{entity.Date.Hour:00}:{entity.Date.Minute:00}";
            // Rounded to a whole percent with no space; Math.Round rounds halves to the even
            // number, so 49.5 gives "50%" and 48.5 gives "48%".
            ResultText = $"{(int)Math.Round(entity.Result)}%";
            SetName = entity.SetName;
            ResultColor = color;
            Date = entity.Date;
            LevelTime = entity.LevelTime;
            Scores = entity.Scores;
            SerializedProgress = entity.SerializedProgress;
            CorrectAnswers = entity.CorrectAnswers;
            IncorrectAnswers = entity.IncorrectAnswers;
            // Must come after LearnType is assigned, since SetIcon switches on it.
            SetIcon();
        }

        /// <summary>
        /// A learn type with no case leaves Icon null and Color at the default empty Color. This
        /// Color is separate from the ResultColor passed to the constructor.
        /// </summary>
        private void SetIcon()
        {
            switch (LearnType)
            {
                case LearnType.Quiz:
                    Icon = "ic_quiz";
                    Color = Color.FromArgb(41, 121, 255);
                    break;
                case LearnType.Listen:
                    Icon = "ic_headset";
                    Color = Color.FromArgb(255, 23, 68);
                    break;
                case LearnType.Write:
                    Icon = "ic_write";
                    Color = Color.FromArgb(100, 221, 23);
                    break;
                case LearnType.Speech:
                    Icon = "ic_speak_2";
                    Color = Color.FromArgb(255, 109, 0);
                    break;
            }
        }
    }
}
