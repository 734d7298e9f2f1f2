/*
 * One marker in a strip of answered questions. It starts as a neutral circle in a theme-dependent
 * colour, and UpdateIcon switches it to a check or cancel mark with a matching colour and stores
 * the question and answer texts.
 */
using MvvmCross.ViewModels;
using System.Drawing;

namespace Melrivik.Data.Models.ViewModels
{
    public class ProgressItem : MvxViewModel
    {
        private string _icon;
        private Color _textColor;
        private string _answer;
        private string _question;

        public string Icon
        {
            get => _icon;
            set => SetProperty(ref _icon, value);
        }
        public Color TextColor
        {
            get => _textColor;
            set => SetProperty(ref _textColor, value);
        }
        public string Answer
        {
            get => _answer;
            set => SetProperty(ref _answer, value);
        }

        public string Question
        {
            get => _question;
            set => SetProperty(ref _question, value);
        }

        public ProgressItem(bool isDarkMode)
        {
            Icon = "ic_circle";
            TextColor = isDarkMode ? Color.FromArgb(30, 37, 43) : Color.FromArgb(117, 167, 255);
        }

        /// <summary>
        /// Every property here raises a change notification, so a bound view redraws as soon as
        /// this runs. Both texts get fixed Polish prefixes.
        /// </summary>
        public void UpdateIcon(bool isCorrect, string question, string answer)
        {
            if (isCorrect)
            {
                Icon = "ic_check";
                TextColor = Color.GreenYellow;
            }
            else
            {
                Icon = "ic_cancel";
                TextColor = Color.Red;
            }

            Question = "Pytanie: " + question;
            Answer = "Odpowiedź: " + answer;
        }
    }
}
