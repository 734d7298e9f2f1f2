/*
 * Describes one selectable appearance option of a given AppearanceType, with its image, value,
 * optional colour and required sex. IsSelected and ImageFolder raise change notifications; the
 * other properties are plain.
 */
using static Melrivik.Data.Models.Enums;
using MvvmCross.ViewModels;

namespace Melrivik.Data.Models.ViewModels
{
    public class AppearanceModel : MvxViewModel
    {
        private bool _isSelected;
        private string _imageFolder;

        public AppearanceType AppearanceType { get; set; }
        public string Value { get; set; }
        public string Image { get; set; }
        public string Color { get; set; }
        public string ImageFolder
        {
            get => _imageFolder;
            set
            {
                SetProperty(ref _imageFolder, value);
            }
        }
        public Sex RequiredSex { get; set; }

        /// <summary>
        /// Color defaults to an empty string and RequiredSex to Sex.Unknown when left out.
        /// ImageFolder is never set here.
        /// </summary>
        public AppearanceModel(AppearanceType appearanceType, string image, string value, string color = "", Sex requiredSex = Sex.Unknown)
        {
            AppearanceType = appearanceType;
            Image = image;
            Value = value;
            Color = color;
            RequiredSex = requiredSex;
        }

        public AppearanceModel() { }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                SetProperty(ref _isSelected, value);
            }
        }
    }
}
