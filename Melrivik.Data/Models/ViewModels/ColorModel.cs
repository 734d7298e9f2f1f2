/*
 * Wraps a single colour value string given to the constructor.
 */
using MvvmCross.ViewModels;

namespace Melrivik.Data.Models.ViewModels
{
    public class ColorModel
    {
        public string Value { get; set; }

        public ColorModel(string value)
        {
            Value = value;
        }
    }
}
