/*
 * Gathers app-wide settings and small shared helpers. Constants holds static values, with the
 * server address taken from the MELRIVIK_SERVER_URL environment variable when it is set. Two
 * EventArgs types each carry a single position or correctness value to event handlers.
 * ExtensionMethods adds string normalization, month naming and an in-place cryptographic shuffle,
 * plus a GetLevelWords shortcut that forwards WordEntity lists to Helpers.
 */
namespace Melrivik.Core
{
    public class Constants
    {
        /// <summary>
        /// The environment variable is read once, when the class is initialized, so changing it
        /// later in the same process has no effect here.
        /// </summary>
        public static readonly string SERVER_URL = System.Environment.GetEnvironmentVariable("MELRIVIK_SERVER_URL") ?? "http://203.0.113.10:5000";
        public const string PRIVACY_POLICY_URL = "http://www.vocabapp.example/privacy-policy";
        public const string TERMS_OF_USE_URL = "http://www.vocabapp.example/terms-of-use";
        /// <summary>
        /// This is parsed during type initialization. A malformed string would make the first use
        /// of any static readonly member of Constants fail with a TypeInitializationException.
        /// </summary>
        public static readonly System.Guid LANGUAGE_ID = System.Guid.Parse("bb3d026e-1e71-4f85-8af5-d82d186d3f72");
        public static readonly string FEED_URL = "http://vocabapp.example/atom.xml";
        public static readonly string EMAIL = "kontakt@vocabapp.example";
        public static readonly int VOICE_RECOGNIZER_ID = 1211;
        public static readonly string FACEBOOK_ID = "YOUR_FACEBOOK_APP_ID";
        public static readonly string GOOGLE_LOGIN_URL_ANDROID = "com.googleusercontent.apps.YOUR_ANDROID_CLIENT_ID:/oauth2redirect";
        public static readonly string GOOGLE_LOGIN_ID_ANDROID = "YOUR_ANDROID_CLIENT_ID.apps.googleusercontent.com";
        public static readonly string GOOGLE_LOGIN_URL_IOS = "com.googleusercontent.apps.YOUR_IOS_CLIENT_ID:/oauth2redirect";
        public static readonly string GOOGLE_LOGIN_ID_IOS = "YOUR_IOS_CLIENT_ID.apps.googleusercontent.com";
        public static readonly string COINS_12500 = "product_coins_12500";
        public static readonly string COINS_5000 = "product_coins_5000";
        public static readonly string COINS_2000 = "product_coins_2000";
        public static readonly string COINS_900 = "product_coins_900";
        public static readonly string COINS_450 = "product_coins_450";
        public static readonly string VIP_1 = "product_vip_1";
        public static readonly string VIP_6 = "product_vip_6";
        public static readonly string VIP_12 = "product_vip_12";
        public static readonly int GIFT_HOURS = 8;
    }

    /// <summary>
    /// Carries one integer position, and the property stays settable after construction.
    /// </summary>
    public class PositionEventArgs : System.EventArgs
    {
        public int Position { get; set; }

        public PositionEventArgs(int position)
        {
            Position = position;
        }
    }

    public class IsCorrectEventArgs : System.EventArgs
    {
        public bool IsCorrect { get; set; }

        public IsCorrectEventArgs(bool isCorrect)
        {
            IsCorrect = isCorrect;
        }
    }

    public static class ExtensionMethods
    {
        /// <summary>
        /// Lets a List&lt;WordEntity&gt; call Helpers.GetLevelWords directly, keeping the same
        /// default of true for setOpposite.
        /// </summary>
        public static System.Collections.Generic.Dictionary<Data.Models.ViewModels.WordModel, bool> GetLevelWords(this System.Collections.Generic.List<Data.Models.Entities.WordEntity> words, bool setOpposite = true) => Helpers.GetLevelWords(words, setOpposite);

        public static string RemovePolishChars(this string str)
        {
            // Lowercasing runs first, using the current culture, so uppercase Polish letters are
            // folded before the replacements: "Łódź" becomes "łódź" and then "lodz". Only these
            // nine letters are mapped, and other diacritics stay.
            return str.ToLower().Replace("ą", "a").Replace("ę", "e").Replace("ć", "c").Replace("ś", "s").Replace("ź", "z").Replace("ż", "z").Replace("ó", "o").Replace("ł", "l").Replace("ń", "n");
        }

        /// <summary>
        /// Polish month name from the month number as text: "3" gives "Marzec".
        /// </summary>
        public static string ToMonthName(this string month) => new[] { "Styczeń", "Luty", "Marzec", "Kwiecień", "Maj", "Czerwiec", "Lipiec", "Sierpień", "Wrzesień", "Październik", "Listopad", "Grudzień" }[int.Parse(month) - 1];

        /// <summary>
        /// In-place Fisher–Yates shuffle that draws each index from a cryptographic random 32-bit
        /// number instead of System.Random.
        /// </summary>
        public static void Shuffle<T>(this System.Collections.Generic.IList<T> list)
        {
            // One provider serves every draw in this call and is disposed when the method returns.
            using var provider = new System.Security.Cryptography.RNGCryptoServiceProvider();

            int n = list.Count;
            // n is the length of the still-unshuffled prefix. The loop stops at 1 because a lone
            // element has nowhere to move, so empty and single-item lists stay unchanged.
            while (n > 1)
            {
                byte[] box = new byte[4];
                // Rejection sampling keeps the modulo unbiased. For n = 10, uint.MaxValue / 10 =
                // 429496729, so only numbers below 4294967290 are kept, and each of the 10 results
                // comes from exactly 429496729 values; lists longer than a byte's 255 work too.
                do
                {
                    provider.GetBytes(box);
                }
                while (!(System.BitConverter.ToUInt32(box, 0) < n * (uint.MaxValue / n)));
                // k falls in 0..n-1. After the decrement, n indexes the last unshuffled slot,
                // which swaps with k and is then fixed. A 3-item list gets two swaps, with k drawn
                // from 0..2 and then from 0..1.
                int k = (int)(System.BitConverter.ToUInt32(box, 0) % n);
                n--;
                T value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }
    }
}
