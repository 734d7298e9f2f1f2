/*
 * Editable word pair whose English and Polish values raise MvvmCross property-change notifications
 * through SetProperty when they change. Id and IsOpposite are plain properties that raise no
 * notification.
 */
using System;
using MvvmCross.ViewModels;

namespace Melrivik.Data.Models.ViewModels
{
    public class WordModel : MvxViewModel
    {
        private string _englishValue;
        private string _polishValue;

        public Guid Id { get; set; }
        public bool IsOpposite { get; set; }

        public string EnglishValue
        {
            get => _englishValue;
            set => SetProperty(ref _englishValue, value);
        }
        public string PolishValue
        {
            get => _polishValue;
            set => SetProperty(ref _polishValue, value);
        }
    }
}
