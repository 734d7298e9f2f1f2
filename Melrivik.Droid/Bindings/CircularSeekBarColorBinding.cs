/*
 * Binds an Android Color one way onto the progress colour of a circular seek bar; the cast to int
 * yields the packed ARGB value that the control's property takes.
 */
using Android.Graphics;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;
using ME.Tankery.Lib.Circularseekbar;

namespace Melrivik.Droid.Bindings
{
    public class CircularSeekBarColorBinding : MvxTargetBinding<CircularSeekBar, Color>
    {
        public CircularSeekBarColorBinding(CircularSeekBar target) : base(target)
        {
        }

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        protected override void SetValue(Color color)
        {
            Target.CircleProgressColor = (int)color;
        }
    }
}
