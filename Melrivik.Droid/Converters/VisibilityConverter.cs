/*
 * Maps a bound bool to view visibility, with the converter parameter choosing how false hides the
 * view.
 */
using System.Globalization;
using MvvmCross.Plugin.Visibility;
using MvvmCross.UI;

namespace Melrivik.Droid.Converters
{
    public class VisibilityConverter : MvxBaseVisibilityValueConverter<bool>
    {
        protected override MvxVisibility Convert(bool value, object parameter, CultureInfo culture)
        {
            if (parameter == null)
            {
                // With no parameter, false collapses the view and frees its space.
                return value ? MvxVisibility.Visible : MvxVisibility.Collapsed;
            }
            else
            {
                string inputParameter = parameter.ToString();
                if (inputParameter == "hidden")
                {
                    // "hidden" keeps the view's layout space when false.
                    return value ? MvxVisibility.Visible : MvxVisibility.Hidden;
                }
                else
                {
                    // Any other parameter collapses the view whatever the value.
                    return MvxVisibility.Collapsed;
                }
            }
        }
    }
}
