/*
 * Works like the SrcAtop tint binding but with Multiply: the parsed colour multiplies each pixel,
 * so white areas take the colour and dark areas stay dark. Bound one way; null or empty clears the
 * filter.
 */
using Android.Graphics;
using FFImageLoading.Cross;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;

namespace Melrivik.Droid.Bindings
{
    public class MultiplyColorFilterMvxTargetBinding : MvxTargetBinding<MvxCachedImageView, string>
    {
        public MultiplyColorFilterMvxTargetBinding(MvxCachedImageView target) : base(target)
        {
        }

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        protected override void SetValue(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                Target.SetColorFilter(Color.ParseColor(value), PorterDuff.Mode.Multiply);
            }
            else
            {
                Target.ClearColorFilter();
            }
        }
    }
}
