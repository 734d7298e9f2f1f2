/*
 * Base for view models that show a character built from layered images, turning one JSON
 * appearance string into flat bindable string properties. SetAppearance deserializes the JSON once
 * into CharacterAppearanceModel, copies each part into its own property and derives SkinColor from
 * Skin. RefreshImages then raises a change notification for every part so bound views redraw.
 */
using Melrivik.Data.Models.ViewModels;
using Microsoft.Extensions.Logging;
using MvvmCross.Navigation;
using Newtonsoft.Json;

namespace Melrivik.Core.ViewModels
{
    public abstract class BaseAppearanceViewModel : BaseViewModel
    {
        /// <summary>
        /// Non-null after the first SetAppearance call, and its presence is what stops later calls
        /// from reloading.
        /// </summary>
        public CharacterAppearanceModel CharacterAppearanceModel { get; set; }

        #region Appearance properties

        /// <summary>
        /// Plain auto-properties that raise no notification when set. Code that changes them must
        /// call RefreshImages for views to update.
        /// </summary>
        public string Background { get; set; }
        public string Skin { get; set; }
        public string Beard { get; set; }
        public string BeardColor { get; set; }
        public string HeadColor { get; set; }
        public string ClothesColor { get; set; }
        public string SkinColor { get; set; }
        public string Eye { get; set; }
        public string Eyebrow { get; set; }
        public string Mouth { get; set; }
        public string Head { get; set; }
        public string Glasses { get; set; }
        public string Clothes { get; set; }

        #endregion

        public BaseAppearanceViewModel(ILoggerFactory logProvider, IMvxNavigationService navigationService) : base(logProvider, navigationService)
        {
        }

        protected void SetAppearance(string appearance)
        {
            // Only the first call does anything. Once the model is set, later appearance strings
            // are ignored until CharacterAppearanceModel is cleared.
            if (CharacterAppearanceModel == null)
            {
                CharacterAppearanceModel = JsonConvert.DeserializeObject<CharacterAppearanceModel>(appearance);

                Skin = CharacterAppearanceModel.SkinValue;
                Beard = CharacterAppearanceModel.BeardValue;
                BeardColor = CharacterAppearanceModel.BeardColor;
                Eye = CharacterAppearanceModel.EyeValue;
                Eyebrow = CharacterAppearanceModel.EyebrowValue;
                Mouth = CharacterAppearanceModel.MouthValue;
                Background = CharacterAppearanceModel.BackgroundValue;
                Head = CharacterAppearanceModel.HeadValue;
                HeadColor = CharacterAppearanceModel.HeadColor;
                Clothes = CharacterAppearanceModel.ClothesValue;
                ClothesColor = CharacterAppearanceModel.ClothesColor;
                Glasses = CharacterAppearanceModel.GlassesValue;
                // Must follow the Skin assignment, because SkinColor is computed from it.
                SkinColor = Helpers.GetSkinColor(Skin);

                // Needed because the assignments above go straight to auto-properties and raise no
                // change notification.
                RefreshImages();
            }
        }

        protected void RefreshImages()
        {
            RaisePropertyChanged(() => Skin);
            RaisePropertyChanged(() => Beard);
            RaisePropertyChanged(() => BeardColor);
            RaisePropertyChanged(() => Eye);
            RaisePropertyChanged(() => Eyebrow);
            RaisePropertyChanged(() => Mouth);
            RaisePropertyChanged(() => Background);
            RaisePropertyChanged(() => Head);
            RaisePropertyChanged(() => HeadColor);
            RaisePropertyChanged(() => Clothes);
            RaisePropertyChanged(() => ClothesColor);
            RaisePropertyChanged(() => Glasses);
            RaisePropertyChanged(() => SkinColor);
        }
    }
}
