/*
 * Plain container for the string value chosen for each layer of a character's look, with separate
 * colour strings for beard, head and clothes. It raises no change notifications, and every
 * property starts null.
 */
namespace Melrivik.Data.Models.ViewModels
{
    public class CharacterAppearanceModel
    {
        public string BackgroundValue { get; set; }
        public string SkinValue { get; set; }
        public string BeardValue { get; set; }
        public string EyeValue { get; set; }
        public string EyebrowValue { get; set; }
        public string MouthValue { get; set; }
        public string BeardColor { get; set; }
        public string HeadValue { get; set; }
        public string HeadColor { get; set; }
        public string GlassesValue { get; set; }
        public string ClothesValue { get; set; }
        public string ClothesColor { get; set; }

        public CharacterAppearanceModel() { }
    }
}
