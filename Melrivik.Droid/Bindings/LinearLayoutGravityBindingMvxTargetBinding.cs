/*
 * Sets a LinearLayout's horizontal gravity from a one-way bound string: exactly "R" aligns right,
 * any other non-empty text aligns left, and null or empty leaves the current gravity untouched.
 */
using Android.Widget;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;

namespace Melrivik.Droid.Bindings
{
    public class LinearLayoutGravityBindingMvxTargetBinding : MvxTargetBinding<LinearLayout, string>
    {
        public LinearLayoutGravityBindingMvxTargetBinding(LinearLayout target) : base(target)
        {
        }

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        protected override void SetValue(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                Target.SetHorizontalGravity(value == "R" ? Android.Views.GravityFlags.Right : Android.Views.GravityFlags.Left);
            }
        }
    }
}
