/*
 * Pushes an integer from the view model into a circular seek bar's Progress, one way only, so
 * drags on the bar are not written back through this binding.
 */
using Android.Graphics;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;
using ME.Tankery.Lib.Circularseekbar;

namespace Melrivik.Droid.Bindings
{
    public class CircularSeekBarProgressBinding : MvxTargetBinding<CircularSeekBar, int>
    {
        public CircularSeekBarProgressBinding(CircularSeekBar target) : base(target)
        {
        }

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        protected override void SetValue(int progress)
        {
            Target.Progress = progress;
        }
    }
}
