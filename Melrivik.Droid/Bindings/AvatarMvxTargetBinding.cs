/*
 * Shows an avatar from raw image bytes in an ImageView, bound one way from view model to view: the
 * bytes are decoded into a bitmap, and a null value falls back to the bundled default avatar
 * drawable.
 */
using Android.Graphics;
using Android.OS;
using Android.Widget;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;

namespace Melrivik.Droid.Bindings
{
    public class AvatarMvxTargetBinding : MvxTargetBinding<ImageView, byte[]>
    {
        public AvatarMvxTargetBinding(ImageView target) : base(target)
        {
        }

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        protected override void SetValue(byte[] value)
        {
            if (value != null)
            {
                Bitmap bitmap = BitmapFactory.DecodeByteArray(value, 0, value.Length);
                Target.SetImageBitmap(bitmap);
            }
            else
            {
                Target.SetImageResource(Resource.Drawable.avatar_default);
            }
        }
    }
}
