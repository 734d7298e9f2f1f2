/*
 * Holds fixed lookup catalogues of appearance entries (backgrounds, skins, heads, clothes, eyes,
 * eyebrows, mouths, beards, glasses), two palettes of colour strings and two lists of head keys.
 * Each catalogue is a static property that builds its list on first read and keeps it in a private
 * static field, so every later read returns that same instance. Many entries are built with
 * TintColor, which is itself fixed on its first read from SettingsService.IsNightMode, so those
 * entries carry whatever tint applied when they were built. GetAppearanceModels narrows one
 * catalogue to the values a caller passes in, and GetDefaultSex builds a fresh set of radio
 * options for a Sex value.
 */
using static Melrivik.Data.Models.Enums;
using Melrivik.Data.Models.ViewModels;
using System.Collections.Generic;
using System.Linq;

namespace Melrivik.Core
{
    /// <summary>
    /// Every member is static and the class holds no instance state, so creating an instance gives
    /// access to nothing extra.
    /// </summary>
    public class Common
    {
        /// <summary>
        /// Cache for TintColor; it stays null until the getter is first read.
        /// </summary>
        private static string _TintColor = null;
        public static string TintColor
        {
            get
            {
                // Both branches of the assignment below produce a non-empty string, so this test
                // passes only on the first read. After that, later changes to
                // SettingsService.IsNightMode leave TintColor unchanged. Entries already built
                // into a catalogue also keep the colour they were given.
                if (string.IsNullOrEmpty(_TintColor))
                {
                    _TintColor = SettingsService.IsNightMode ? "#F5F5F5" : "#0A1015";
                }
                return _TintColor;
            }
        }

        #region Get


        /// <summary>
        /// Get list of pairs &lt;Title, Value&gt; for one type element.
        /// </summary>
        /// <param name="appearanceType">type of appearance</param>
        /// <param name="items">list of values in appearance object</param>
        /// <returns>AppearanceModel with &lt;Title, Value&gt; that has value from items list param</returns>
        public static List<AppearanceModel> GetAppearanceModels(AppearanceType appearanceType, List<string> items)
        {
            // Each case filters one catalogue by testing whether items contains an entry's Value.
            // Where with ToList runs at once and keeps catalogue order, not the order of items.
            // Repeated strings in items do not repeat entries, and strings matching no Value are
            // ignored. Example: for Glasses, if items matches two Values, the result has those two
            // entries plus any entry whose Value is empty.
            switch (appearanceType)
            {
                case AppearanceType.Background:
                    // A null items throws a NullReferenceException here and in every other
                    // filtering case, because the lambda calls items.Contains. The Skin case is
                    // the exception, since it never touches items.
                    return Backgrounds.Where(x => items.Contains(x.Value)).ToList();
                case AppearanceType.Skin:
                    // Skins comes back whole and items is ignored. Unlike the other cases, this
                    // returns the cached list itself rather than a new one, so a caller that adds
                    // or removes entries changes the catalogue for every later reader.
                    return Skins;
                case AppearanceType.Head:
                    // An entry with a null or empty Value passes whatever items holds. So for
                    // Head, and likewise for Beard and Glasses, that entry stays in the result
                    // even when items is empty.
                    return Heads.Where(x => string.IsNullOrEmpty(x.Value) || items.Contains(x.Value)).ToList();
                case AppearanceType.Clothes:
                    return Clothes.Where(x => items.Contains(x.Value)).ToList();
                case AppearanceType.Eye:
                    return Eyes.Where(x => items.Contains(x.Value)).ToList();
                case AppearanceType.Eyebrows:
                    return Eyebrows.Where(x => items.Contains(x.Value)).ToList();
                case AppearanceType.Mouth:
                    return Mouths.Where(x => items.Contains(x.Value)).ToList();
                case AppearanceType.Beard:
                    return Beards.Where(x => string.IsNullOrEmpty(x.Value) || items.Contains(x.Value)).ToList();
                case AppearanceType.Glasses:
                    return Glasses.Where(x => string.IsNullOrEmpty(x.Value) || items.Contains(x.Value)).ToList();
            }
            // Reached only for an AppearanceType value not handled above. The caller gets a new
            // empty list rather than null.
            return new List<AppearanceModel>();
        }

        /// <summary>
        /// Backing field for Backgrounds; null until the first read.
        /// </summary>
        private static List<AppearanceModel> _backgrounds = null;
        public static List<AppearanceModel> Backgrounds
        {
            get
            {
                if (_backgrounds == null)
                {
                    // Twenty-two entries, none built with TintColor and none with an empty string.
                    // A Background filter therefore returns only exact matches and may return an
                    // empty list.
                    _backgrounds = new List<AppearanceModel>()
                {
                    new AppearanceModel(AppearanceType.Background, "background_1_big", "background_1"),
                    new AppearanceModel(AppearanceType.Background, "background_2_big", "background_2"),
                    new AppearanceModel(AppearanceType.Background, "background_3_big", "background_3"),
                    new AppearanceModel(AppearanceType.Background, "background_4_big", "background_4"),
                    new AppearanceModel(AppearanceType.Background, "background_5_big", "background_5"),
                    new AppearanceModel(AppearanceType.Background, "background_6_big", "background_6"),
                    new AppearanceModel(AppearanceType.Background, "background_7_big", "background_7"),
                    new AppearanceModel(AppearanceType.Background, "background_8_big", "background_8"),
                    new AppearanceModel(AppearanceType.Background, "background_9_big", "background_9"),
                    new AppearanceModel(AppearanceType.Background, "background_10_big", "background_10"),
                    new AppearanceModel(AppearanceType.Background, "background_11_big", "background_11"),
                    new AppearanceModel(AppearanceType.Background, "background_12_big", "background_12"),
                    new AppearanceModel(AppearanceType.Background, "background_13_big", "background_13"),
                    new AppearanceModel(AppearanceType.Background, "background_14_big", "background_14"),
                    new AppearanceModel(AppearanceType.Background, "background_15_big", "background_15"),
                    new AppearanceModel(AppearanceType.Background, "background_16_big", "background_16"),
                    new AppearanceModel(AppearanceType.Background, "background_17_big", "background_17"),
                    new AppearanceModel(AppearanceType.Background, "background_18_big", "background_18"),
                    new AppearanceModel(AppearanceType.Background, "background_19_big", "background_19"),
                    new AppearanceModel(AppearanceType.Background, "background_20_big", "background_20"),
                    new AppearanceModel(AppearanceType.Background, "background_21_big", "background_21"),
                    new AppearanceModel(AppearanceType.Background, "background_22_big", "background_22"),
                };
                }
                return _backgrounds;
            }
        }

        /// <summary>
        /// Backing field for Clothes; null until the first read.
        /// </summary>
        private static List<AppearanceModel> _clothes = null;
        public static List<AppearanceModel> Clothes
        {
            get
            {
                if (_clothes == null)
                {
                    // All nine entries are built with TintColor. Building them reads TintColor and
                    // so fixes it, if nothing has read it yet.
                    _clothes = new List<AppearanceModel>()
                {
                    new AppearanceModel(AppearanceType.Clothes, "clothes_1_big", "clothes_1", TintColor),
                    new AppearanceModel(AppearanceType.Clothes, "clothes_2_big", "clothes_2", TintColor),
                    new AppearanceModel(AppearanceType.Clothes, "clothes_3_big", "clothes_3", TintColor),
                    new AppearanceModel(AppearanceType.Clothes, "clothes_4_big", "clothes_4", TintColor),
                    new AppearanceModel(AppearanceType.Clothes, "clothes_5_big", "clothes_5", TintColor),
                    new AppearanceModel(AppearanceType.Clothes, "clothes_6_big", "clothes_6", TintColor),
                    new AppearanceModel(AppearanceType.Clothes, "clothes_7_big", "clothes_7", TintColor),
                    new AppearanceModel(AppearanceType.Clothes, "clothes_8_big", "clothes_8", TintColor),
                    new AppearanceModel(AppearanceType.Clothes, "clothes_9_big", "clothes_9", TintColor),
                };
                }
                return _clothes;
            }
        }

        /// <summary>
        /// Backing field for Glasses; null until the first read.
        /// </summary>
        private static List<AppearanceModel> _glasses = null;
        public static List<AppearanceModel> Glasses
        {
            get
            {
                if (_glasses == null)
                {
                    // Seven entries. The first is built with an empty string where the others have
                    // a key, and the Glasses case of GetAppearanceModels keeps any entry with an
                    // empty Value whatever items holds.
                    _glasses = new List<AppearanceModel>()
                {
                    new AppearanceModel(AppearanceType.Glasses, "none", string.Empty),
                    new AppearanceModel(AppearanceType.Glasses, "glasses_1_big", "glasses_1"),
                    new AppearanceModel(AppearanceType.Glasses, "glasses_2_big", "glasses_2"),
                    new AppearanceModel(AppearanceType.Glasses, "glasses_3_big", "glasses_3"),
                    new AppearanceModel(AppearanceType.Glasses, "glasses_4_big", "glasses_4"),
                    new AppearanceModel(AppearanceType.Glasses, "glasses_5_big", "glasses_5"),
                    new AppearanceModel(AppearanceType.Glasses, "glasses_6_big", "glasses_6"),
                };
                }
                return _glasses;
            }
        }

        /// <summary>
        /// Backing field for Heads; null until the first read.
        /// </summary>
        private static List<AppearanceModel> _heads = null;
        public static List<AppearanceModel> Heads
        {
            get
            {
                if (_heads == null)
                {
                    // Thirty-five entries, with the first built from an empty string like the
                    // first Glasses and Beards entries. Some entries pass a Sex argument and
                    // others omit it. head_12 passes string.Empty where every other keyed entry
                    // passes TintColor.
                    _heads = new List<AppearanceModel>()
                {
                    new AppearanceModel(AppearanceType.Head, "none", string.Empty),
                    new AppearanceModel(AppearanceType.Head, "head_1_big", "head_1", TintColor),
                    new AppearanceModel(AppearanceType.Head, "head_2_big", "head_2", TintColor, Sex.Female),
                    new AppearanceModel(AppearanceType.Head, "head_3_big", "head_3", TintColor, Sex.Male),
                    new AppearanceModel(AppearanceType.Head, "head_4_big", "head_4", TintColor),
                    new AppearanceModel(AppearanceType.Head, "head_5_big", "head_5", TintColor),
                    new AppearanceModel(AppearanceType.Head, "head_6_big", "head_6", TintColor),
                    new AppearanceModel(AppearanceType.Head, "head_7_big", "head_7", TintColor),
                    new AppearanceModel(AppearanceType.Head, "head_8_big", "head_8", TintColor, Sex.Female),
                    new AppearanceModel(AppearanceType.Head, "head_9_big", "head_9", TintColor, Sex.Female),
                    new AppearanceModel(AppearanceType.Head, "head_10_big", "head_10", TintColor, Sex.Female),
                    new AppearanceModel(AppearanceType.Head, "head_11_big", "head_11", TintColor, Sex.Female),
                    new AppearanceModel(AppearanceType.Head, "head_12_big", "head_12", string.Empty, Sex.Female),
                    new AppearanceModel(AppearanceType.Head, "head_13_big", "head_13", TintColor),
                    new AppearanceModel(AppearanceType.Head, "head_14_big", "head_14", TintColor, Sex.Female),
                    new AppearanceModel(AppearanceType.Head, "head_15_big", "head_15", TintColor),
                    new AppearanceModel(AppearanceType.Head, "head_16_big", "head_16", TintColor),
                    new AppearanceModel(AppearanceType.Head, "head_17_big", "head_17", TintColor, Sex.Female),
                    new AppearanceModel(AppearanceType.Head, "head_18_big", "head_18", TintColor, Sex.Female),
                    new AppearanceModel(AppearanceType.Head, "head_19_big", "head_19", TintColor, Sex.Female),
                    new AppearanceModel(AppearanceType.Head, "head_20_big", "head_20", TintColor, Sex.Female),
                    new AppearanceModel(AppearanceType.Head, "head_21_big", "head_21", TintColor, Sex.Female),
                    new AppearanceModel(AppearanceType.Head, "head_22_big", "head_22", TintColor, Sex.Female),
                    new AppearanceModel(AppearanceType.Head, "head_23_big", "head_23", TintColor, Sex.Male),
                    new AppearanceModel(AppearanceType.Head, "head_24_big", "head_24", TintColor, Sex.Male),
                    new AppearanceModel(AppearanceType.Head, "head_25_big", "head_25", TintColor, Sex.Male),
                    new AppearanceModel(AppearanceType.Head, "head_26_big", "head_26", TintColor),
                    new AppearanceModel(AppearanceType.Head, "head_27_big", "head_27", TintColor, Sex.Male),
                    new AppearanceModel(AppearanceType.Head, "head_28_big", "head_28", TintColor, Sex.Male),
                    new AppearanceModel(AppearanceType.Head, "head_29_big", "head_29", TintColor, Sex.Male),
                    new AppearanceModel(AppearanceType.Head, "head_30_big", "head_30", TintColor, Sex.Male),
                    new AppearanceModel(AppearanceType.Head, "head_31_big", "head_31", TintColor, Sex.Male),
                    new AppearanceModel(AppearanceType.Head, "head_32_big", "head_32", TintColor, Sex.Male),
                    new AppearanceModel(AppearanceType.Head, "head_33_big", "head_33", TintColor, Sex.Male),
                    new AppearanceModel(AppearanceType.Head, "head_34_big", "head_34", TintColor),
                };
                }
                return _heads;
            }
        }

        /// <summary>
        /// Backing field for DefaultColors; null until the first read.
        /// </summary>
        private static List<AppearanceColorModel> _defaultColors = null;
        public static List<AppearanceColorModel> DefaultColors
        {
            get
            {
                if (_defaultColors == null)
                {
                    // Fifteen colour strings in #RRGGBB form. GetAppearanceModels does not use
                    // them, and they share no value with BeardColors.
                    _defaultColors = new List<AppearanceColorModel>()
                {
                    new AppearanceColorModel("#262E33"),
                    new AppearanceColorModel("#FF9639"),
                    new AppearanceColorModel("#FFE345"),
                    new AppearanceColorModel("#5199E4"),
                    new AppearanceColorModel("#25557C"),
                    new AppearanceColorModel("#9ADC23"),
                    new AppearanceColorModel("#597624"),
                    new AppearanceColorModel("#FF488E"),
                    new AppearanceColorModel("#FF5C5C"),
                    new AppearanceColorModel("#FD2727"),
                    new AppearanceColorModel("#BC3AF8"),
                    new AppearanceColorModel("#49D5B6"),
                    new AppearanceColorModel("#CCCCCC"),
                    new AppearanceColorModel("#5D5D5D"),
                    new AppearanceColorModel("#FFFFFF"),
                };
                }
                return _defaultColors;
            }
        }

        /// <summary>
        /// Backing field for Skins; null until the first read.
        /// </summary>
        private static List<AppearanceModel> _skins = null;
        public static List<AppearanceModel> Skins
        {
            get
            {
                if (_skins == null)
                {
                    // Seven entries, none built with TintColor. This list is handed out directly
                    // by the Skin case of GetAppearanceModels, so it must not be changed by
                    // callers that expect a fixed catalogue.
                    _skins = new List<AppearanceModel>()
                {
                    new AppearanceModel(AppearanceType.Skin, "skin_tanned_big", "skin_tanned"),
                    new AppearanceModel(AppearanceType.Skin, "skin_yellow_big", "skin_yellow"),
                    new AppearanceModel(AppearanceType.Skin, "skin_light_big", "skin_light"),
                    new AppearanceModel(AppearanceType.Skin, "skin_medium_big", "skin_medium"),
                    new AppearanceModel(AppearanceType.Skin, "skin_brown_big", "skin_brown"),
                    new AppearanceModel(AppearanceType.Skin, "skin_dark_brown_big", "skin_dark_brown"),
                    new AppearanceModel(AppearanceType.Skin, "skin_black_big", "skin_black"),
                };
                }
                return _skins;
            }
        }

        /// <summary>
        /// Backing field for Beards; null until the first read.
        /// </summary>
        private static List<AppearanceModel> _beards = null;
        public static List<AppearanceModel> Beards
        {
            get
            {
                if (_beards == null)
                {
                    // Six entries: one built from an empty string, then five keyed entries built
                    // with TintColor.
                    _beards = new List<AppearanceModel>()
                {
                    new AppearanceModel(AppearanceType.Beard, "none", string.Empty),
                    new AppearanceModel(AppearanceType.Beard, "beard_1_big", "beard_1", TintColor),
                    new AppearanceModel(AppearanceType.Beard, "beard_2_big", "beard_2", TintColor),
                    new AppearanceModel(AppearanceType.Beard, "beard_3_big", "beard_3", TintColor),
                    new AppearanceModel(AppearanceType.Beard, "beard_4_big", "beard_4", TintColor),
                    new AppearanceModel(AppearanceType.Beard, "beard_5_big", "beard_5", TintColor),
                };
                }
                return _beards;
            }
        }

        /// <summary>
        /// Backing field for BeardColors; null until the first read.
        /// </summary>
        private static List<AppearanceColorModel> _beardColors = null;
        public static List<AppearanceColorModel> BeardColors
        {
            get
            {
                if (_beardColors == null)
                {
                    // Eight #RRGGBB strings, kept apart from DefaultColors and sharing no value
                    // with it.
                    _beardColors = new List<AppearanceColorModel>()
                {
                    new AppearanceColorModel("#4A312C"),
                    new AppearanceColorModel("#906154"),
                    new AppearanceColorModel("#2C1B18"),
                    new AppearanceColorModel("#D6B370"),
                    new AppearanceColorModel("#B58143"),
                    new AppearanceColorModel("#C93305"),
                    new AppearanceColorModel("#7A7A7A"),
                    new AppearanceColorModel("#F6F6F6"),
                };
                }
                return _beardColors;
            }
        }

        /// <summary>
        /// Backing field for Eyes; null until the first read.
        /// </summary>
        private static List<AppearanceModel> _eyes = null;
        public static List<AppearanceModel> Eyes
        {
            get
            {
                if (_eyes == null)
                {
                    // Twelve entries. Six (1, 2, 4, 6, 8 and 11) are built with TintColor and six
                    // omit it. The Eye case of GetAppearanceModels keeps only exact matches,
                    // because no entry here has an empty string.
                    _eyes = new List<AppearanceModel>()
                {
                    new AppearanceModel(AppearanceType.Eye, "eyes_1_big", "eyes_1", TintColor),
                    new AppearanceModel(AppearanceType.Eye, "eyes_2_big", "eyes_2", TintColor),
                    new AppearanceModel(AppearanceType.Eye, "eyes_3_big", "eyes_3"),
                    new AppearanceModel(AppearanceType.Eye, "eyes_4_big", "eyes_4", TintColor),
                    new AppearanceModel(AppearanceType.Eye, "eyes_5_big", "eyes_5"),
                    new AppearanceModel(AppearanceType.Eye, "eyes_6_big", "eyes_6", TintColor),
                    new AppearanceModel(AppearanceType.Eye, "eyes_7_big", "eyes_7"),
                    new AppearanceModel(AppearanceType.Eye, "eyes_8_big", "eyes_8", TintColor),
                    new AppearanceModel(AppearanceType.Eye, "eyes_9_big", "eyes_9"),
                    new AppearanceModel(AppearanceType.Eye, "eyes_10_big", "eyes_10"),
                    new AppearanceModel(AppearanceType.Eye, "eyes_11_big", "eyes_11", TintColor),
                    new AppearanceModel(AppearanceType.Eye, "eyes_12_big", "eyes_12")
                };
                }
                return _eyes;
            }
        }

        /// <summary>
        /// Backing field for Eyebrows; null until the first read.
        /// </summary>
        private static List<AppearanceModel> _eyebrows = null;
        public static List<AppearanceModel> Eyebrows
        {
            get
            {
                if (_eyebrows == null)
                {
                    // All twelve entries are built with TintColor, and none has an empty string,
                    // so filtering keeps only exact matches.
                    _eyebrows = new List<AppearanceModel>()
                {
                    new AppearanceModel(AppearanceType.Eyebrows, "eyebrows_1_big", "eyebrows_1", TintColor),
                    new AppearanceModel(AppearanceType.Eyebrows, "eyebrows_2_big", "eyebrows_2", TintColor),
                    new AppearanceModel(AppearanceType.Eyebrows, "eyebrows_3_big", "eyebrows_3", TintColor),
                    new AppearanceModel(AppearanceType.Eyebrows, "eyebrows_4_big", "eyebrows_4", TintColor),
                    new AppearanceModel(AppearanceType.Eyebrows, "eyebrows_5_big", "eyebrows_5", TintColor),
                    new AppearanceModel(AppearanceType.Eyebrows, "eyebrows_6_big", "eyebrows_6", TintColor),
                    new AppearanceModel(AppearanceType.Eyebrows, "eyebrows_7_big", "eyebrows_7", TintColor),
                    new AppearanceModel(AppearanceType.Eyebrows, "eyebrows_8_big", "eyebrows_8", TintColor),
                    new AppearanceModel(AppearanceType.Eyebrows, "eyebrows_9_big", "eyebrows_9", TintColor),
                    new AppearanceModel(AppearanceType.Eyebrows, "eyebrows_10_big", "eyebrows_10", TintColor),
                    new AppearanceModel(AppearanceType.Eyebrows, "eyebrows_11_big", "eyebrows_11", TintColor),
                    new AppearanceModel(AppearanceType.Eyebrows, "eyebrows_12_big", "eyebrows_12", TintColor)
                };
                }
                return _eyebrows;
            }
        }

        /// <summary>
        /// Backing field for Mouths; null until the first read.
        /// </summary>
        private static List<AppearanceModel> _mouths = null;
        public static List<AppearanceModel> Mouths
        {
            get
            {
                if (_mouths == null)
                {
                    // Eleven entries. Five (2, 3, 5, 7 and 10) are built with TintColor and the
                    // rest omit it.
                    _mouths = new List<AppearanceModel>()
                {
                    new AppearanceModel(AppearanceType.Mouth, "mouth_1_big", "mouth_1"),
                    new AppearanceModel(AppearanceType.Mouth, "mouth_2_big", "mouth_2", TintColor),
                    new AppearanceModel(AppearanceType.Mouth, "mouth_3_big", "mouth_3", TintColor),
                    new AppearanceModel(AppearanceType.Mouth, "mouth_4_big", "mouth_4"),
                    new AppearanceModel(AppearanceType.Mouth, "mouth_5_big", "mouth_5", TintColor),
                    new AppearanceModel(AppearanceType.Mouth, "mouth_6_big", "mouth_6"),
                    new AppearanceModel(AppearanceType.Mouth, "mouth_7_big", "mouth_7", TintColor),
                    new AppearanceModel(AppearanceType.Mouth, "mouth_8_big", "mouth_8"),
                    new AppearanceModel(AppearanceType.Mouth, "mouth_9_big", "mouth_9"),
                    new AppearanceModel(AppearanceType.Mouth, "mouth_10_big", "mouth_10", TintColor),
                    new AppearanceModel(AppearanceType.Mouth, "mouth_11_big", "mouth_11")
                };
                }
                return _mouths;
            }
        }

        /// <summary>
        /// Backing field for DisabledBeardsForHeadKey; null until the first read.
        /// </summary>
        private static List<string> _disabledBeardsForHeadKey = null;
        public static List<string> DisabledBeardsForHeadKey
        {
            get
            {
                if (_disabledBeardsForHeadKey == null)
                {
                    // Two keys with the same spelling as keys of two Heads entries. Nothing in
                    // this class reads the list, and GetAppearanceModels does not apply it when
                    // filtering Beards. The shared instance is returned, so any change a caller
                    // makes persists.
                    _disabledBeardsForHeadKey = new List<string>()
                    {
                        "head_2",
                        "head_3"
                    };
                }
                return _disabledBeardsForHeadKey;
            }
        }

        /// <summary>
        /// Backing field for DisabledGlassesForHeadKey; null until the first read.
        /// </summary>
        private static List<string> _disabledGlassesForHeadKey = null;
        public static List<string> DisabledGlassesForHeadKey
        {
            get
            {
                if (_disabledGlassesForHeadKey == null)
                {
                    // One key, spelled like the last Heads entry. As with the beard list,
                    // GetAppearanceModels does not consult it, and the same mutable instance is
                    // returned on every read.
                    _disabledGlassesForHeadKey = new List<string>()
                    {
                        "head_34"
                    };
                }
                return _disabledGlassesForHeadKey;
            }
        }

        /// <summary>
        /// Builds a fresh radio list on every call, with exactly one entry checked. Example:
        /// Sex.Female marks only the second entry. The int values come from the Sex enum, so
        /// reordering the enum changes what gets stored. The labels are display text and are not
        /// localised here.
        /// </summary>
        public static List<RadioModel> GetDefaultSex(Sex userSex)
        {
            // Entries always come out in the order Male, Female, Unknown, whatever the enum order.
            // A Sex value equal to none of the three, such as one cast from an arbitrary int,
            // leaves every entry unchecked.
            return new List<RadioModel> {
                    new RadioModel("Mężczyzna", (int)Sex.Male, userSex == Sex.Male),
                    new RadioModel("Kobieta", (int)Sex.Female, userSex == Sex.Female),
                    new RadioModel("-", (int)Sex.Unknown, userSex == Sex.Unknown),
                };
        }
        #endregion
    }
}
