/*
 * Greys out an image view while the bound flag is true and restores it when false: true applies a
 * zero-saturation colour matrix and lowers alpha, false removes the filter and returns to full
 * opacity.
 */
using Android.Graphics;
using Android.Widget;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;

namespace Melrivik.Droid.Bindings
{
    public class GrayScaleFilterBinding : MvxTargetBinding<ImageView, bool>
    {
        public GrayScaleFilterBinding(ImageView target) : base(target)
        {
        }

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        protected override void SetValue(bool value)
        {
            if (value)
            {
                ColorMatrix matrix = new ColorMatrix();
                matrix.SetSaturation(0);

                ColorMatrixColorFilter matrixColorFilter = new ColorMatrixColorFilter(matrix);
                Target.SetColorFilter(matrixColorFilter);
                // 128 of 255 is about half opacity.
                Target.ImageAlpha = 128;
            }
            else
            {
                Target.SetColorFilter(null);
                Target.ImageAlpha = 255;
            }
        }
    }
}
