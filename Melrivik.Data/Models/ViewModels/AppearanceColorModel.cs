/*
 * Wraps one appearance colour value as a string. The parameterless constructor leaves Value null.
 */
using static Melrivik.Data.Models.Enums;
using MvvmCross.ViewModels;

namespace Melrivik.Data.Models.ViewModels
{
    public class AppearanceColorModel : MvxViewModel
    {
        public string Value { get; set; }

        public AppearanceColorModel(string value)
        {
            Value = value;
        }

        public AppearanceColorModel() { }
    }
}
