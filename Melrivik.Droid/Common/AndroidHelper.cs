/*
 * Small Android helpers: a wrapper that lets a managed value travel as a Java object, theme
 * selection from the night-mode setting, and density-based dp-to-pixel conversion.
 */
using Android.Content;

namespace Melrivik.Droid.Common
{
    public class AndroidHelper
    {
        public class JavaObject<T> : Java.Lang.Object
        {
            public JavaObject(T obj)
            {
                Value = obj;
            }

            public T Value { get; private set; }
        }

        public static void SetTheme(Context context)
        {
            int theme = GetCurrentTheme();
            if (theme != 0)
            {
                context.SetTheme(theme);
            }
        }

        public static int GetCurrentTheme()
        {
            if (!Melrivik.Core.SettingsService.IsNightMode)
            {
                return Resource.Style.MelrivikTheme;
            }
            else
            {
                return Resource.Style.MelrivikThemeNight;
            }
        }

        public static int ConvertDpToPx(Context context, float dp)
        {
            // Truncates toward zero: 16 dp at density 2.0 is 32 px, while 15 dp at density 1.5 is
            // 22.5 and becomes 22.
            return (int)((dp) * context.Resources.DisplayMetrics.Density);
        }
    }
}
