/*
 * Turns a drawable's resource name into its resource id using the current activity, so image
 * resources can be bound by name; null or empty gives 0, and GetIdentifier also returns 0 for an
 * unknown name.
 */
using System;
using System.Globalization;
using Android.Content;
using MvvmCross.Converters;
using Plugin.CurrentActivity;

namespace Melrivik.Droid.Converters
{
    public class StringToIntValueConverter : MvxValueConverter<string, int>
    {
        public Context Context => CrossCurrentActivity.Current.Activity;

        protected override int Convert(string value, Type targetType, object parameter, CultureInfo culture)
        {
            if (string.IsNullOrEmpty(value))
            {
                return 0;
            }

            return Context.Resources.GetIdentifier(value, "drawable", Context.PackageName);
        }
    }
}
