/*
 * Paints a view's background from a colour string bound one way; the string is parsed by
 * Color.ParseColor, and a null or empty value leaves the existing background as it is.
 */
using Android.Graphics;
using Android.Views;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;
using Xamarin.Essentials;

namespace Melrivik.Droid.Bindings
{
    public class ViewColorBindingMvxTargetBinding : MvxTargetBinding<View, string>
    {
        public ViewColorBindingMvxTargetBinding(View target) : base(target)
        {
        }

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        protected override void SetValue(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                Target.SetBackgroundColor(Color.ParseColor(value));
            }
        }
    }
}
