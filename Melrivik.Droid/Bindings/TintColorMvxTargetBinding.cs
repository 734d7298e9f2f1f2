/*
 * Applies an Android Color as a colour filter on an image view, bound one way; every value applies
 * a filter, as there is no branch that clears it.
 */
using Android.Graphics;
using Android.Widget;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;

namespace Melrivik.Droid.Bindings
{
    public class TintColorMvxTargetBinding : MvxTargetBinding<ImageView, Color>
    {
        public TintColorMvxTargetBinding(ImageView target) : base(target)
        {
        }

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        protected override void SetValue(Color value)
        {
            Target.SetColorFilter(value);
        }
    }
}
