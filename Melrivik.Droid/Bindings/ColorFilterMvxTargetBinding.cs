/*
 * Tints a cached image view with a colour given as a string, bound one way: a non-empty value is
 * parsed and drawn SrcAtop over the image's opaque pixels, and null or empty removes any filter.
 */
using Android.Graphics;
using FFImageLoading.Cross;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;

namespace Melrivik.Droid.Bindings
{
    public class ColorFilterMvxTargetBinding : MvxTargetBinding<MvxCachedImageView, string>
    {
        public ColorFilterMvxTargetBinding(MvxCachedImageView target) : base(target)
        {
        }

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        protected override void SetValue(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                Target.SetColorFilter(Color.ParseColor(value), PorterDuff.Mode.SrcAtop);
            }
            else
            {
                Target.ClearColorFilter();
            }
        }
    }
}
