// Stand-in of Android.Content (Context, Intent, receivers, resources, package info): run by Android.App.AndroidHost, headless.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Runtime;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string AlarmService = "alarm";
        public const string NotificationService = "notification";
        public const string InputMethodService = "input_method";

        public Context() { }
        protected Context(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>
        /// With no app set, the context stands in as its own application context, unlike Android,
        /// where ApplicationContext always gives the application's context.
        /// </summary>
        public Context ApplicationContext => AndroidHost.App ?? this;
        public string PackageName => AndroidHost.PackageName;
        public PackageManager PackageManager { get; } = new PackageManager();
        public Resources Resources => AndroidHost.Resources;
        public ContentResolver ContentResolver { get; } = new ContentResolver();
        public Java.IO.File CacheDir => new Java.IO.File(Directory.CreateDirectory(Path.Combine(AndroidHost.DataDir, "cache")).FullName);
        /// <summary>The style last set by SetTheme (0: the default theme).</summary>
        public int ThemeResId { get; private set; }

        public virtual void SetTheme(int resid) => ThemeResId = resid;
        public virtual void StartActivity(Intent intent) => AndroidHost.StartActivity(intent);
        public virtual void StartService(Intent service) => AndroidHost.StartService(service);
        public virtual bool StopService(Intent name) => AndroidHost.StopService(name);
        public virtual Java.Lang.Object GetSystemService(string name) => AndroidHost.GetSystemService(name);
    }

    public class ContentResolver : Java.Lang.Object { }

    [Flags]
    public enum ActivityFlags { NewTask = 0x10000000, ClearTask = 0x8000 }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        public const string ActionLockedBootCompleted = "android.intent.action.LOCKED_BOOT_COMPLETED";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        private readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) : this(action) { Data = uri; }
        /// <summary>
        /// The package context is ignored and only the class is kept, so the intent names no
        /// package, unlike Android, where the component carries the context's package.
        /// </summary>
        public Intent(Context packageContext, System.Type type) { ComponentType = type; }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; private set; }
        public string Type { get; private set; }
        public ActivityFlags Flags { get; private set; }
        /// <summary>The app class the intent names (the component), or null for an intent meant for another app.</summary>
        public System.Type ComponentType { get; }

        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, string[] value) => Put(name, value);
        public Intent PutStringArrayListExtra(string name, IList<string> value) => Put(name, value);
        public string GetStringExtra(string name) => extras.TryGetValue(name, out var v) ? v as string : null;
        public IList<string> GetStringArrayListExtra(string name) => extras.TryGetValue(name, out var v) ? v as IList<string> : null;

        public static Intent CreateChooser(Intent target, string title) => new Intent(ActionChooser).Put(ExtraIntent, target).Put(ExtraTitle, title);

        private Intent Put(string name, object value) { extras[name] = value; return this; }

        public override string ToString() => "Intent { " + string.Join(" ", new[] { Action == null ? null : "act=" + Action, Data == null ? null : "dat=" + Data,
            Type == null ? null : "typ=" + Type, ComponentType == null ? null : "cmp=" + ComponentType.Name }.Where(s => s != null)
            .Concat(extras.Select(p => p.Key + "=" + (p.Value is IEnumerable<string> list ? string.Join(",", list) : p.Value)))) + " }";
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
        /// <summary>The broadcast stays open after OnReceive until the result's Finish.</summary>
        public PendingResult GoAsync() => new PendingResult();

        public class PendingResult : Java.Lang.Object
        {
            /// <summary>
            /// Finish does nothing in this stub, unlike Android, where it completes the broadcast
            /// kept open by GoAsync.
            /// </summary>
            public void Finish() { }
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public string Name { get; set; }
        public bool Enabled { get; set; }
    }

    public class ActivityNotFoundException : Java.Lang.Throwable { public ActivityNotFoundException(string message) : base(message) { } }

    public interface IDialogInterface { void Cancel(); void Dismiss(); }
    public interface IDialogInterfaceOnShowListener { void OnShow(IDialogInterface dialog); }

    public enum DialogButtonType { Positive = -1, Negative = -2 }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public class DialogMultiChoiceClickEventArgs : EventArgs
    {
        public DialogMultiChoiceClickEventArgs(int which, bool isChecked) { Which = which; IsChecked = isChecked; }
        public int Which { get; }
        public bool IsChecked { get; }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Portrait = 1 }
    public enum Permission { Granted = 0, Denied = -1 }

    public class PackageInfo : Java.Lang.Object
    {
        public int VersionCode => (int)LongVersionCode;
        public long LongVersionCode { get; internal set; }
        public string VersionName { get; internal set; }
    }

    /// <summary>The app's version comes from its assembly version: name "major.minor.build", code major·10000 + minor·100 + build.</summary>
    public class PackageManager : Java.Lang.Object
    {
        /// <summary>
        /// The package name and flags are ignored and any name gets this app's version, unlike
        /// Android, which throws NameNotFoundException for an unknown package; version 2.3.4 gives
        /// name "2.3.4" and code 2·10000 + 3·100 + 4 = 20304.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            var v = AndroidHost.AppAssembly?.GetName().Version ?? new Version(1, 0, 0);
            return new PackageInfo { VersionName = v.ToString(3), LongVersionCode = v.Major * 10000 + v.Minor * 100 + Math.Max(v.Build, 0) };
        }
    }
}

namespace Android.Content.Res
{
    public class ColorStateList : Java.Lang.Object
    {
        private ColorStateList(int color) { DefaultColor = color; }
        public int DefaultColor { get; }
        public static ColorStateList ValueOf(Android.Graphics.Color color) => new ColorStateList(color);
    }

    /// <summary>
    /// The app's resources: ids from the generated Resource class (named by [assembly: ResourceDesigner]) and android.R,
    /// files and values/*.xml from AndroidHost.ResourcesPath.
    /// </summary>
    public class Resources : Java.Lang.Object
    {
        private readonly Dictionary<int, (string Type, string Name)> names = new Dictionary<int, (string, string)>();
        private readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        private readonly Dictionary<int, XDocument> xml = new Dictionary<int, XDocument>();
        private Dictionary<string, string> values;

        internal Resources(IEnumerable<System.Type> designers)
        {
            foreach (var nested in designers.SelectMany(d => d.GetNestedTypes()))
                foreach (var f in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral && f.FieldType == typeof(int)))
                {
                    var type = nested.Name == "Animation" ? "anim" : nested.Name.ToLowerInvariant();
                    var id = (int)f.GetRawConstantValue();
                    names[id] = (type, f.Name);
                    ids[type + "/" + f.Name] = id;
                }
        }

        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

        /// <summary>
        /// The package argument is ignored, and app and android.R ids share one table keyed
        /// "type/name", so when both define a name the one read last wins, unlike Android, where
        /// each package keeps its own ids.
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage) => ids.TryGetValue(defType + "/" + name, out var id) ? id : 0;
        /// <summary>The name of a resource id ("toolbar", "activity_main"), null when the id is unknown.</summary>
        public string GetResourceEntryName(int resid) => names.TryGetValue(resid, out var n) ? n.Name : null;
        public int GetColor(int id) => Android.Graphics.Color.ParseColor(Value(id));

        /// <summary>"@type/name" (also "@+id/name", "@android:id/name") to its id, 0 when unknown.</summary>
        internal int IdOf(string reference)
        {
            var m = Regex.Match(reference ?? "", @"^@\+?(?:android:)?(\w+)/(\w+)$");
            return m.Success ? GetIdentifier(m.Groups[2].Value, m.Groups[1].Value, null) : 0;
        }

        /// <summary>An attribute value with "@string/x" (and other values references) replaced by its text.</summary>
        internal string Resolve(string value) => value != null && value.StartsWith("@") && IdOf(value) is int id && id != 0 && Value(id) is string v ? v : value;

        internal XDocument Xml(int resid)
        {
            lock (xml)
            {
                if (!xml.TryGetValue(resid, out var doc))
                {
                    var (type, name) = names.TryGetValue(resid, out var n) ? n : throw new NotFoundException("Resource ID #0x" + resid.ToString("x"));
                    xml[resid] = doc = XDocument.Load(Path.Combine(AndroidHost.ResourcesPath, type, name + ".xml"));
                }
                return doc;
            }
        }

        private string Value(int resid)
        {
            lock (ids)
                values ??= Directory.EnumerateFiles(Path.Combine(AndroidHost.ResourcesPath, "values"), "*.xml")
                    .SelectMany(f => XDocument.Load(f).Root.Elements())
                    .Where(e => e.Attribute("name") != null)
                    .GroupBy(e => e.Name.LocalName + "/" + e.Attribute("name").Value).ToDictionary(g => g.Key, g => g.Last().Value);
            return names.TryGetValue(resid, out var n) && values.TryGetValue(n.Type + "/" + n.Name, out var v) ? v : null;
        }

        public class NotFoundException : Java.Lang.Throwable { public NotFoundException(string message) : base(message) { } }
    }
}
