/*
 * Builds a server image URL from a file name, with the converter parameter choosing the size
 * folder and defaulting to medium when the parameter is not a string.
 */
using System;
using System.Globalization;
using Melrivik.Core;
using MvvmCross.Converters;

namespace Melrivik.Droid.Converters
{
    public class StringToStringValueConverter : MvxValueConverter<string, string>
    {
        protected override string Convert(string value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                string size = "medium";
                if (parameter is string)
                {
                    size = parameter.ToString();
                }

                if (string.IsNullOrEmpty(value))
                {
                    return string.Empty;
                }
                else
                {
                    // For example, value cat with parameter small gives SERVER_URL +
                    // /Images/small/cat.png.
                    return Constants.SERVER_URL + "/Images/" + size + "/" + value + ".png";
                }
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
