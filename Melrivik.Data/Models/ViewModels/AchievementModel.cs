/*
 * Holds one achievement's display data, filled by the constructor. Only Icon raises a change
 * notification, so it alone can be swapped and shown while a view is bound.
 */
using MvvmCross.ViewModels;

namespace Melrivik.Data.Models.ViewModels
{
    public class AchievementModel : MvxViewModel
    {
        private string _icon;

        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// SetProperty raises PropertyChanged only when the new value differs from the stored one.
        /// </summary>
        public string Icon
        {
            get => _icon;
            set => SetProperty(ref _icon, value);
        }
        public bool IsUnlocked { get; set; }

        public AchievementModel(
            string name,
            string description,
            string icon,
            bool isUnlocked)
        {
            Name = name;
            Description = description;
            Icon = icon;
            IsUnlocked = isUnlocked;
        }
    }
}
