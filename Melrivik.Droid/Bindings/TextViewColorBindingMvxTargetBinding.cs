/*
 * Sets a TextView's text colour from a one-way bound System.Drawing.Color, converted to the
 * Android colour type by Xamarin.Essentials' ToPlatformColor before it reaches the view.
 */
using Android.Widget;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;
using System.Drawing;
using Xamarin.Essentials;

namespace Melrivik.Droid.Bindings
{
    public class TextViewColorBindingMvxTargetBinding : MvxTargetBinding<TextView, Color>
    {
        public TextViewColorBindingMvxTargetBinding(TextView target) : base(target)
        {
        }

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        protected override void SetValue(Color value)
        {
            Target.SetTextColor(value.ToPlatformColor());
        }
    }
}
