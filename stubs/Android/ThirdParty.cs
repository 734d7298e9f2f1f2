// Stand-in of small third-party Android libraries the app calls: CheeseBind, Plugin.CurrentActivity, Plugin.Connectivity, Xamarin.Essentials (Android part), Firebase, the circular seek bar, Konfetti, Lottie.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace CheeseBind
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class BindViewAttribute : Attribute
    {
        public BindViewAttribute(int value) { Value = value; }
        public int Value { get; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class OnClickAttribute : Attribute
    {
        public OnClickAttribute(int value) { Value = value; }
        public int Value { get; }
    }

    /// <summary>
    /// Fills [BindView] fields (of the class and its bases) with the views found by id (a missing view leaves the field as it is)
    /// and wires [OnClick] methods, with () or (object, EventArgs), to the views' Click; binding again first unwires.
    /// </summary>
    public static class Cheeseknife
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly ConditionalWeakTable<object, List<(View View, EventHandler Handler)>> wired = new ConditionalWeakTable<object, List<(View, EventHandler)>>();

        public static void Bind(Activity activity) => Bind(activity, activity.FindViewById);
        public static void Bind(object target, View view) => Bind(target, view.FindViewById);

        public static void Reset(object target)
        {
            Unwire(target);
            foreach (var f in Hierarchy(target).SelectMany(t => t.GetFields(Members)).Where(f => f.IsDefined(typeof(BindViewAttribute)))) f.SetValue(target, null);
        }

        private static void Bind(object target, Func<int, View> find)
        {
            Unwire(target);
            foreach (var type in Hierarchy(target))
            {
                foreach (var field in type.GetFields(Members))
                {
                    if (field.GetCustomAttribute<BindViewAttribute>() is not BindViewAttribute bind || find(bind.Value) is not View view) continue;
                    if (!field.FieldType.IsInstanceOfType(view))
                        throw new InvalidCastException($"{type.Name}.{field.Name}: the layout's view with id {bind.Value} is a {view.GetType().Name}, not a {field.FieldType.Name}");
                    field.SetValue(target, view);
                }
                foreach (var method in type.GetMethods(Members))
                {
                    if (method.GetCustomAttribute<OnClickAttribute>() is not OnClickAttribute click || find(click.Value) is not View view) continue;
                    EventHandler handler;
                    if (method.GetParameters().Length > 0) handler = (EventHandler)method.CreateDelegate(typeof(EventHandler), target);
                    else { var action = (Action)method.CreateDelegate(typeof(Action), target); handler = (s, e) => action(); }
                    view.Click += handler;
                    wired.GetOrCreateValue(target).Add((view, handler));
                }
            }
        }

        private static void Unwire(object target)
        {
            if (!wired.TryGetValue(target, out var list)) return;
            foreach (var (view, handler) in list) view.Click -= handler;
            list.Clear();
        }

        private static IEnumerable<Type> Hierarchy(object target)
        {
            for (var t = target.GetType(); t != null && t != typeof(object); t = t.BaseType) yield return t;
        }
    }
}

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }
        Context AppContext { get; }
    }

    /// <summary>AndroidHost keeps Activity current (the activity created or resumed last).</summary>
    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivity();

        private sealed class CurrentActivity : ICurrentActivity
        {
            public Activity Activity { get; set; }
            public Context AppContext => AndroidHost.App ?? (Context)Activity;
        }
    }
}

namespace Plugin.Connectivity
{
    public interface IConnectivity { bool IsConnected { get; } }

    /// <summary>The headless device is always online (its server is on this machine).</summary>
    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new Connectivity();
        /// <summary>
        /// This is always true in this stub, whatever the network state, while the plugin reports
        /// the device's actual connectivity.
        /// </summary>
        private sealed class Connectivity : IConnectivity { public bool IsConnected => true; }
    }
}

namespace Xamarin.Essentials
{
    public static class Platform
    {
        /// <summary>Essentials keeps nothing per activity here: none of its activity-bound features are used.</summary>
        public static void Init(Activity activity, Bundle bundle) { }
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToPlatformColor(this System.Drawing.Color color) => new global::Android.Graphics.Color(color.ToArgb());
    }
}

namespace Firebase.Analytics
{
    /// <summary>Analytics events go to the log.</summary>
    public sealed class FirebaseAnalytics : Java.Lang.Object
    {
        /// <summary>
        /// This returns a new object on every call, while Firebase hands out one shared instance
        /// per app.
        /// </summary>
        public static FirebaseAnalytics GetInstance(Context context) => new FirebaseAnalytics();
        public void LogEvent(string name, Bundle parameters) => Log.Info("FA", "Logging event: " + name + (parameters == null ? "" : " " + parameters));
    }
}

namespace Firebase.Crashlytics
{
    /// <summary>Recorded exceptions go to the log.</summary>
    public sealed class FirebaseCrashlytics : Java.Lang.Object
    {
        public static FirebaseCrashlytics Instance { get; } = new FirebaseCrashlytics();
        public void RecordException(Java.Lang.Throwable throwable) => Log.Error("FirebaseCrashlytics", (throwable.InnerException ?? throwable).ToString());
    }
}

namespace Firebase.Messaging
{
    /// <summary>AndroidHost creates the app's subclass for each message (AndroidHost.Push) and for the first token.</summary>
    public class FirebaseMessagingService : Service
    {
        public override IBinder OnBind(Intent intent) => null;
        public virtual void OnNewToken(string token) { }
        public virtual void OnMessageReceived(RemoteMessage message) { }
    }

    public class RemoteMessage : Java.Lang.Object
    {
        public RemoteMessage(IDictionary<string, string> data) { Data = data; }
        public IDictionary<string, string> Data { get; }
    }
}

namespace ME.Tankery.Lib.Circularseekbar
{
    /// <summary>
    /// This view draws nothing in this stub, since it has no drawing override, unlike the library's
    /// view, which paints the circle and its progress arc. Max and CircleProgressColor are only
    /// stored.
    /// </summary>
    public class CircularSeekBar : View
    {
        private float progress;
        public CircularSeekBar(Context context) : base(context) { }
        public float Max { get; set; } = 100;
        public float Progress { get => progress; set => progress = Math.Clamp(value, 0, Max); }
        public int CircleProgressColor { get; set; }
    }
}

namespace NL.Dionsegijn.Konfetti
{
    using NL.Dionsegijn.Konfetti.Models;

    public class KonfettiView : View
    {
        public KonfettiView(Context context) : base(context) { }
        public ParticleSystem Build() => new ParticleSystem();
    }

    /// <summary>No particles: the burst is written to the log.</summary>
    public class ParticleSystem : Java.Lang.Object
    {
        public ParticleSystem AddColors(int[] colors) => this;
        public ParticleSystem SetDirection(double minDegrees, double maxDegrees) => this;
        public ParticleSystem SetSpeed(float minSpeed, float maxSpeed) => this;
        public ParticleSystem SetFadeOutEnabled(bool fade) => this;
        public ParticleSystem SetTimeToLive(long timeInMs) => this;
        public ParticleSystem AddShapes(params Shape[] shapes) => this;
        public ParticleSystem AddSizes(params Size[] possibleSizes) => this;
        public ParticleSystem SetPosition(float x, float y) => this;
        public ParticleSystem SetPosition(float minX, Java.Lang.Float maxX, float minY, Java.Lang.Float maxY) => this;
        public void StreamFor(int particlesPerSecond, long emittingTime) => Log.Info("Konfetti", "confetti for " + emittingTime + " ms");
    }
}

namespace NL.Dionsegijn.Konfetti.Models
{
    public class Shape : Java.Lang.Object
    {
        public static Shape Rect { get; } = new Shape();
        public static Shape Circle { get; } = new Shape();
    }

    public class Size : Java.Lang.Object { public Size(int sizeInDp, float mass) { } }
}

namespace Com.Airbnb.Lottie
{
    public class LottieAnimationView : ImageView
    {
        public LottieAnimationView(Context context) : base(context) { }
        /// <summary>
        /// This does nothing here, since this stub never plays an animation. Lottie's
        /// CancelAnimation stops a running one.
        /// </summary>
        public void CancelAnimation() { }
    }
}
