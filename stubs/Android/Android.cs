// Stand-in of the small Android namespaces the app calls (OS, Runtime, Net, Provider, Util, Text, Graphics, Media, Speech): plain objects; drawing and sound do nothing, what is played or spoken goes to the log.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;

namespace Android
{
    public static class Manifest
    {
        public static class Permission { public const string RecordAudio = "android.permission.RECORD_AUDIO"; }
    }

    /// <summary>Framework resources (android.R); values as in the platform, apart from the app's 0x7f ids.</summary>
    public sealed class Resource
    {
        public sealed class Id { public const int Home = 0x0102002c; }
    }
}

namespace Android.Runtime
{
    public interface IJavaObject { }

    public enum JniHandleOwnership { DoNotTransfer = 0 }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    /// <summary>Names the generated Resource class of an app assembly (written by stubs/Android/Resource.targets).</summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName) { FullName = fullName; }
        public string FullName { get; }
    }

    public static class Extensions
    {
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject => (TResult)instance;
    }
}

namespace Android.OS
{
    public interface IBinder { }
    public interface IParcelable { }

    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();
        public void PutString(string key, string value) => values[key] = value;
        public override string ToString() => "{" + string.Join(", ", values.Select(p => p.Key + "=" + p.Value)) + "}";
    }

    public sealed class PersistableBundle : Java.Lang.Object { }

    public enum BuildVersionCodes { N = 24, O = 26, P = 28, Q = 29 }

    public static class Build
    {
        /// <summary>
        /// Fixed at Q whatever runs the code, unlike Android, which reports the platform's own
        /// level.
        /// </summary>
        public static class VERSION { public static BuildVersionCodes SdkInt => BuildVersionCodes.Q; }
    }

    public static class SystemClock
    {
        public static long ElapsedRealtime() => Environment.TickCount64;
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string text;
        private Uri(string text) { this.text = text; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        /// <summary>
        /// The parts are joined as given, unlike Android, which encodes the scheme-specific part
        /// and the fragment.
        /// </summary>
        public static Uri FromParts(string scheme, string ssp, string fragment) => new Uri(scheme + ":" + ssp + (fragment == null ? "" : "#" + fragment));
        public override string ToString() => text;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";

        public static class Secure
        {
            public const string AndroidId = "android_id";
            public static string GetString(ContentResolver resolver, string name) => name == AndroidId ? AndroidHost.DeviceId : null;
        }
    }
}

namespace Android.Util
{
    /// <summary>The element's attributes in an inflated layout (namespace android → "android:", app namespaces → "local:").</summary>
    public interface IAttributeSet
    {
        string GetAttributeValue(string namespaceUri, string name);
    }

    public enum DisplayMetricsDensity { Xxhigh = 480 }

    /// <summary>The headless screen: 1080×1920 px at xxhdpi.</summary>
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 1920;
        public float Density { get; set; } = 3f;
        public DisplayMetricsDensity DensityDpi { get; set; } = DisplayMetricsDensity.Xxhigh;
    }

    /// <summary>Logcat: lines go to AndroidHost.TakeLog().</summary>
    public static class Log
    {
        public static int Error(string tag, string msg) => AndroidHost.WriteLog("E/" + tag + ": " + msg);
        public static int Info(string tag, string msg) => AndroidHost.WriteLog("I/" + tag + ": " + msg);
    }
}

namespace Android.Text
{
    public interface ISpanned : Java.Lang.ICharSequence { }

    public enum FromHtmlOptions { ModeLegacy = 0 }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text) { Text = text; }
        public IEnumerable<char> Text { get; }
    }

    /// <summary>HTML to plain text: line breaks kept, tags dropped, entities decoded; the addresses of the &lt;a href&gt; links kept in order.</summary>
    public static class Html
    {
        public static ISpanned FromHtml(string source) => FromHtml(source, FromHtmlOptions.ModeLegacy);

        /// <summary>
        /// The flags are ignored; only the one mode exists here.
        /// </summary>
        public static ISpanned FromHtml(string source, FromHtmlOptions flags)
        {
            var text = Regex.Replace(Regex.Replace(source ?? "", @"<br\s*/?>|</p>", "\n", RegexOptions.IgnoreCase), "<[^>]*>", "");
            var links = Regex.Matches(source ?? "", @"<a\s[^>]*href\s*=\s*['""]([^'""]*)['""]", RegexOptions.IgnoreCase).Select(m => System.Net.WebUtility.HtmlDecode(m.Groups[1].Value));
            return new Spanned(System.Net.WebUtility.HtmlDecode(text).Trim(), links.ToList());
        }

        internal sealed class Spanned : Java.Lang.String, ISpanned
        {
            public Spanned(string s, IReadOnlyList<string> links) : base(s) { Links = links; }
            public IReadOnlyList<string> Links { get; }
        }
    }
}

namespace Android.Text.Method
{
    public interface IMovementMethod { }

    public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
    {
        public static LinkMovementMethod Instance { get; } = new LinkMovementMethod();
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        private readonly int argb;
        public Color(int argb) { this.argb = argb; }
        public static implicit operator int(Color color) => color.argb;

        public static Color White => new Color(unchecked((int)0xFFFFFFFF));
        public static Color Transparent => new Color(0);
        public static Color Blue => new Color(unchecked((int)0xFF0000FF));
        public static Color BlueViolet => new Color(unchecked((int)0xFF8A2BE2));
        public static Color Violet => new Color(unchecked((int)0xFFEE82EE));
        public static Color DarkViolet => new Color(unchecked((int)0xFF9400D3));

        /// <summary>#RRGGBB or #AARRGGBB.</summary>
        public static Color ParseColor(string colorString)
        {
            // Only hex strings are read: colour names such as "red", which Android accepts, throw
            // here.
            var hex = colorString?.StartsWith("#") == true ? colorString.Substring(1) : null;
            if (hex == null || (hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, System.Globalization.NumberStyles.HexNumber, null, out var v))
                throw new ArgumentException("Unknown color: " + colorString);
            return new Color(unchecked((int)(hex.Length == 6 ? v | 0xFF000000 : v)));
        }
    }

    public enum BlendMode { SrcAtop }

    public class PorterDuff : Java.Lang.Object
    {
        public enum Mode { SrcAtop, Multiply }
    }

    public class ColorFilter : Java.Lang.Object { }

    public class BlendModeColorFilter : ColorFilter { public BlendModeColorFilter(Color color, BlendMode mode) { } }

    public class ColorMatrix : Java.Lang.Object { public void SetSaturation(float sat) { } }

    public class ColorMatrixColorFilter : ColorFilter { public ColorMatrixColorFilter(ColorMatrix matrix) { } }

    public class Canvas : Java.Lang.Object { public Canvas(Bitmap bitmap) { } }

    /// <summary>No pixels: a bitmap keeps its size and, when decoded, the bytes it came from.</summary>
    public class Bitmap : Java.Lang.Object
    {
        public enum Config { Argb8888 }
        public enum CompressFormat { Png }

        private byte[] data = Array.Empty<byte>();
        public int Width { get; private set; }
        public int Height { get; private set; }

        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap { Width = width, Height = height };
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height) => new Bitmap { Width = width, Height = height };
        /// <summary>
        /// Keeps the source's bytes with the new size, so a later Compress writes the unscaled
        /// source bytes.
        /// </summary>
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) => new Bitmap { Width = dstWidth, Height = dstHeight, data = src.data };
        /// <summary>
        /// Writes the kept bytes unchanged whatever the format and quality, unlike Android, which
        /// encodes the pixels. A bitmap made by CreateBitmap writes nothing.
        /// </summary>
        public bool Compress(CompressFormat format, int quality, Stream stream) { stream.Write(data, 0, data.Length); return true; }
        internal static Bitmap Decode(byte[] bytes) => new Bitmap { data = bytes };
    }

    public static class BitmapFactory
    {
        /// <summary>
        /// Any non-empty byte run gives a bitmap of width and height 0, unlike Android, which
        /// returns null for bytes it cannot decode and gives the image's real size.
        /// </summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => length <= 0 ? null : Bitmap.Decode(data.Skip(offset).Take(length).ToArray());
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public void SetColorFilter(ColorFilter colorFilter) { }
        public void SetColorFilter(Color color, PorterDuff.Mode mode) { }
        public void SetTint(int tintColor) { }
    }

    public class ColorDrawable : Drawable { public ColorDrawable(Color color) { } }
}

namespace Android.Media
{
    public enum AudioUsageKind { Media = 1 }
    public enum AudioContentType { Sonification = 4 }

    public class AudioAttributes : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            public Builder SetUsage(AudioUsageKind usage) => this;
            public Builder SetContentType(AudioContentType contentType) => this;
            public AudioAttributes Build() => new AudioAttributes();
        }
    }

    /// <summary>Plays nothing; each Start is written to the log with the sound's name and volume.</summary>
    public class MediaPlayer : Java.Lang.Object
    {
        private string name;
        private float volume = 1;
        public static MediaPlayer Create(Context context, int resid) => new MediaPlayer { name = AndroidHost.Resources.GetResourceEntryName(resid) };
        /// <summary>
        /// Only the louder of the two channels is kept, for the log line.
        /// </summary>
        public void SetVolume(float leftVolume, float rightVolume) => volume = Math.Max(leftVolume, rightVolume);
        public void SetAudioAttributes(AudioAttributes attributes) { }
        public void Start() => Android.Util.Log.Info("MediaPlayer", "play " + name + " volume " + volume);
        public void Release() { }
    }
}

namespace Android.Speech
{
    public static class RecognizerIntent
    {
        public const string ActionRecognizeSpeech = "android.speech.action.RECOGNIZE_SPEECH";
        public const string ExtraLanguageModel = "android.speech.extra.LANGUAGE_MODEL";
        public const string ExtraLanguage = "android.speech.extra.LANGUAGE";
        public const string ExtraResults = "android.speech.extra.RESULTS";
        public const string LanguageModelFreeForm = "free_form";
    }
}

namespace Android.Speech.Tts
{
    public enum QueueMode { Flush = 0 }
    public enum OperationResult { Success = 0 }
    public enum LanguageAvailableResult { Available = 0, MissingData = -1, NotSupported = -2 }

    /// <summary>Speaks into the log ("I/TextToSpeech: [pl] text"); every language is available, speech ends at once.</summary>
    public class TextToSpeech : Java.Lang.Object
    {
        public interface IOnInitListener { void OnInit(OperationResult status); }

        private Java.Util.Locale language;

        public TextToSpeech(Context context, IOnInitListener listener) { AndroidHost.Post(() => listener.OnInit(OperationResult.Success)); }

        public bool IsSpeaking => false;
        public LanguageAvailableResult SetLanguage(Java.Util.Locale loc) { language = loc; return LanguageAvailableResult.Available; }
        public OperationResult Stop() => OperationResult.Success;
        public void Shutdown() { }

        public OperationResult Speak(string text, QueueMode queueMode, Android.OS.Bundle parameters, string utteranceId)
        {
            Android.Util.Log.Info("TextToSpeech", "[" + language + "] " + text);
            return OperationResult.Success;
        }
    }
}
