/*
 * One option of a radio group, with a label, an int value and a notified IsSelected flag. ToString
 * returns Name, so controls that show items through ToString display the label.
 */
using MvvmCross.ViewModels;

namespace Melrivik.Data.Models.ViewModels
{
    public class RadioModel : MvxViewModel
    {
        private bool _isSelected;

        public string Name { get; set; }
        public int Value { get; set; }
        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        public RadioModel(string name, int value, bool isSelected = false)
        {
            Name = name;
            Value = value;
            IsSelected = isSelected;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
