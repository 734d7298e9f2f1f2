/*
 * Pairs a label with an enum value stored as an int and a checked flag that defaults to false. No
 * property raises change notifications.
 */
namespace Melrivik.Data.Models.ViewModels
{
    public class CheckBoxModel
    {
        public string Name { get; set; }
        public int EnumValue { get; set; }
        public bool IsChecked { get; set; }


        public CheckBoxModel(string name, int enumValue, bool isChecked = false)
        {
            Name = name;
            EnumValue = enumValue;
            IsChecked = isChecked;
        }
    }
}
