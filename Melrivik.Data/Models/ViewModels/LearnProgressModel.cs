/*
 * Turns a LevelResultEntity into a progress row. The learn type picks the icon and label, the
 * caller supplies the colour, and the result, serialized progress and date are formatted for
 * display.
 */
using Melrivik.Data.Models.Entities;
using static Melrivik.Data.Models.Enums;
using MvvmCross.ViewModels;
using System;
using System.Drawing;

namespace Melrivik.Data.Models.ViewModels
{
    public class LearnProgressModel : MvxViewModel
    {
        public string Icon { get; set; }
        public string Name { get; set; }
        public string ProgressText { get; set; }
        public Color ProgressColor { get; set; }
        public string SerializedProgress { get; set; }
        public string Date { get; set; }

        public LearnProgressModel(LevelResultEntity levelResult, Color progressColor)
        {
            Icon = GetIconByLearnType(levelResult.LearnType);
            Name = GetNameByLearnType(levelResult.LearnType);
            ProgressColor = progressColor;
            // Rounded to a whole number with a space before the percent sign. Math.Round rounds
            // halves to even, so 72.5 gives "72 %" and 73.5 gives "74 %".
            ProgressText = $"{(int)Math.Round(levelResult.Result)} %";
            SerializedProgress = levelResult.SerializedProgress;
            // Date and time use the current culture's short formats.
            Date = $"{levelResult.Date.ToShortDateString()} {levelResult.Date.ToShortTimeString()}";
        }

        /// <summary>
        /// Returns an empty string for any learn type without a case, as GetNameByLearnType does,
        /// so such a row shows no icon and no name.
        /// </summary>
        private string GetIconByLearnType(LearnType learnType)
        {
            switch (learnType)
            {
                case LearnType.Quiz:
                    return "ic_quiz";
                case LearnType.Listen:
                    return "ic_headset";
                case LearnType.Write:
                    return "ic_write";
                case LearnType.Speech:
                    return "ic_speak_2";
                default:
                    return string.Empty;
            }
        }

        private string GetNameByLearnType(LearnType learnType)
        {
            switch (learnType)
            {
                case LearnType.Quiz:
                    return "Quiz";
                case LearnType.Listen:
                    return "Nauka ze słuchu";
                case LearnType.Write:
                    return "Nauka pisowni";
                case LearnType.Speech:
                    return "Nauka wymowy";
                default:
                    return string.Empty;
            }
        }
    }
}
