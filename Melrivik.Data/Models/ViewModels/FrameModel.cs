/*
 * A named frame option whose IsSelected changes are notified, so a bound list can highlight the
 * selected one.
 */
using MvvmCross.ViewModels;

namespace Melrivik.Data.Models.ViewModels
{
    public class FrameModel : MvxViewModel
    {
        private bool _isSelected;
        public string Name { get; set; }

        public FrameModel(string name)
        {
            Name = name;
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }
    }
}
