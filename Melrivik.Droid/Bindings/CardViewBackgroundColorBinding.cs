/*
 * Sets a CardView's background from a one-way bound System.Drawing.Color; Xamarin.Essentials
 * converts it to an Android colour, and its int form is the packed ARGB value the card takes.
 */
using AndroidX.CardView.Widget;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;
using System.Drawing;
using Xamarin.Essentials;

namespace Melrivik.Droid.Bindings
{
    public class CardViewBackgroundColorBinding : MvxTargetBinding<CardView, Color>
    {
        public CardViewBackgroundColorBinding(CardView target) : base(target)
        {
        }

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        protected override void SetValue(Color color)
        {

            Target.SetCardBackgroundColor((int)color.ToPlatformColor());
        }
    }
}
