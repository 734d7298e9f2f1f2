/*
 * Backs one quiz answer button. The constructor fixes the text colour for the theme and sets the
 * starting colours, and SetColors later shows whether the answer was right by recolouring the
 * background.
 */
using MvvmCross.ViewModels;
using System.Drawing;

namespace Melrivik.Data.Models.ViewModels
{
    public class AnswerButtonModel : MvxViewModel
    {
        private readonly Color _defaultTextColor;
        private string _answerText;
        private Color _textColor;
        private Color _backgroundColor;

        public bool IsCorrect { get; set; }

        public AnswerButtonModel(string answerText, bool isCorrect, bool isDarkMode)
        {
            AnswerText = answerText;
            IsCorrect = isCorrect;
            // Must be assigned before ResetColors runs, because ResetColors reads it. Otherwise
            // the text colour would be the default empty Color.
            _defaultTextColor = isDarkMode ? Color.White : Color.FromArgb(27,30,33);

            ResetColors();
        }

        public void SetColors()
        {
            // Only the background turns green or red; the text keeps its colour and stays readable.
            BackgroundColor = IsCorrect ? Color.GreenYellow : Color.Red;
        }

        /// <summary>
        /// Private and called only from the constructor, so after SetColors has run the colours
        /// stay as it left them.
        /// </summary>
        private void ResetColors()
        {
            TextColor = _defaultTextColor;
            BackgroundColor = Color.FromArgb(41, 121, 255);
        }

        public string AnswerText
        {
            get => _answerText;
            set => SetProperty(ref _answerText, value);
        }

        public Color TextColor
        {
            get => _textColor;
            set => SetProperty(ref _textColor, value);
        }

        public Color BackgroundColor
        {
            get => _backgroundColor;
            set => SetProperty(ref _backgroundColor, value);
        }
    }
}
