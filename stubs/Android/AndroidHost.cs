// Stand-in of the Android system for one app process: UI message loop, activity back stack, services, alarms, dialogs, toasts, notifications; the device drives it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Speech;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using Firebase.Messaging;
using Google.Android.Material.Navigation;
using Plugin.CurrentActivity;

namespace Android.App
{
    /// <summary>
    /// The device calls, on its one UI thread: Start(app assembly), RunUntilIdle after each action, then reads
    /// CurrentActivity (Window.DecorView, OptionsMenu, View.Rows), Dialog, TakeToasts, Notifications, TakeLog.
    /// Actions: View.PerformClick/PerformLongClick/ClickRow, TapLink, Type, Back, SelectMenuItem, PressDialogButton, Speak,
    /// Push, TapNotification, RunDueAlarms, SendBroadcast.
    /// </summary>
    public static class AndroidHost
    {
        private static readonly BlockingCollection<(SendOrPostCallback Callback, object State)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        private static readonly List<Activity> stack = new List<Activity>();
        private static readonly Dictionary<System.Type, Service> services = new Dictionary<System.Type, Service>();
        private static readonly List<Dialog> dialogs = new List<Dialog>();
        private static readonly List<Toast> toasts = new List<Toast>();
        private static readonly List<Notification> notifications = new List<Notification>();
        private static readonly List<Alarm> alarms = new List<Alarm>();
        private static readonly List<string> log = new List<string>();
        private static readonly HashSet<string> granted = new HashSet<string>();
        private static readonly AlarmManager alarmManager = new AlarmManager();
        private static readonly NotificationManager notificationManager = new NotificationManager();
        private static Thread uiThread;
        private static int operations, startId;
        private static Resources resources;
        private static Pending pending;

        public static SynchronizationContext UiContext { get; } = new UiSynchronizationContext();
        public static bool IsUiThread => Thread.CurrentThread == uiThread;
        /// <summary>Where the layout, menu and values XML are read (default: Resources beside the app).</summary>
        public static string ResourcesPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");
        public static string DataDir => Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        public static Assembly AppAssembly { get; private set; }
        public static Application App { get; private set; }
        public static Resources Resources => resources ??= new Resources(new[] { typeof(Android.Resource) }.Concat(Designers()));
        public static string PackageName => File.Exists(Path.Combine(ResourcesPath, "..", "AndroidManifest.xml"))
            ? Regex.Match(File.ReadAllText(Path.Combine(ResourcesPath, "..", "AndroidManifest.xml")), "package=\"([^\"]+)\"").Groups[1].Value
            : AppAssembly?.GetName().Name.ToLowerInvariant();
        internal static IWindowManager WindowManager { get; } = new WindowManagerImpl();

        public static Activity CurrentActivity { get { lock (stack) return stack.LastOrDefault(); } }
        /// <summary>Raised on the UI thread after an activity's OnCreate (lets a test see one that is gone at once, like a splash screen).</summary>
        public static event Action<Activity> ActivityCreated;
        public static IReadOnlyList<Activity> Activities { get { lock (stack) return stack.ToList(); } }
        /// <summary>The top dialog shown (a context menu shows as a dialog of items).</summary>
        public static Dialog Dialog { get { lock (dialogs) return dialogs.LastOrDefault(); } }
        public static IReadOnlyList<Notification> Notifications { get { lock (notifications) return notifications.ToList(); } }

        public static string DeviceId
        {
            get
            {
                var file = Path.Combine(DataDir, ".android_id");
                lock (log) if (!File.Exists(file)) File.WriteAllText(file, Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant());
                return File.ReadAllText(file);
            }
        }

        #region UI loop

        public static void Post(Action action) => UiContext.Post(_ => action(), null);

        /// <summary>
        /// Runs posted work on the calling thread (which becomes the UI thread) until nothing has been posted for
        /// <paramref name="quietMs"/> and no async void method started here is still running; false on timeout.
        /// </summary>
        public static bool RunUntilIdle(int quietMs = 300, int timeoutMs = 30000)
        {
            Attach();
            var clock = Stopwatch.StartNew();
            while (clock.ElapsedMilliseconds < timeoutMs)
            {
                if (queue.TryTake(out var work, Math.Max(quietMs, 1))) Run(work);
                else if (Volatile.Read(ref operations) <= 0) return true;
            }
            return false;
        }

        private static void Attach()
        {
            uiThread ??= Thread.CurrentThread;
            if (IsUiThread) SynchronizationContext.SetSynchronizationContext(UiContext);
        }

        private static void Run((SendOrPostCallback Callback, object State) work)
        {
            // A posted callback that throws is only written to the log, and the loop goes on with
            // the next work. On Android, an uncaught exception on the main thread ends the app
            // process.
            try { work.Callback(work.State); }
            catch (Exception e) { WriteLog("E/AndroidRuntime: FATAL EXCEPTION: " + e); }
        }

        private sealed class UiSynchronizationContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));
            public override SynchronizationContext CreateCopy() => this;
            public override void OperationStarted() => Interlocked.Increment(ref operations);
            public override void OperationCompleted() => Interlocked.Decrement(ref operations);

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsUiThread) { d(state); return; }
                using var done = new ManualResetEventSlim();
                ExceptionDispatchInfo error = null;
                Post(_ => { try { d(state); } catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); } finally { done.Set(); } }, null);
                done.Wait();
                error?.Throw();
            }
        }

        #endregion

        #region Activities

        /// <summary>Creates the app's [Application] class (OnCreate), hands out the first messaging token, then starts the MainLauncher activity.</summary>
        public static void Start(Assembly app)
        {
            Attach();
            AppAssembly = app;
            resources = null;
            var appType = TypesOf(app).FirstOrDefault(t => t.IsDefined(typeof(ApplicationAttribute), false) && typeof(Application).IsAssignableFrom(t));
            App = appType == null ? new Application() : Create<Application>(appType);
            App.OnCreate();
            var tokenFile = Path.Combine(DataDir, ".fcm_token");
            if (!File.Exists(tokenFile))
            {
                var token = Guid.NewGuid().ToString("N");
                File.WriteAllText(tokenFile, token);
                Messaging(s => s.OnNewToken(token));
            }
            StartActivity(new Intent(App, TypesOf(app).First(t => t.GetCustomAttribute<ActivityAttribute>(false)?.MainLauncher == true)).SetAction(Intent.ActionMain));
        }

        internal static void StartActivity(Intent intent)
        {
            // An intent without a component class is only written to the log, and no other app is
            // opened. Android would resolve it to a matching activity of another app, or throw
            // ActivityNotFoundException when none matches.
            if (intent.ComponentType == null) External(intent);
            else Post(() => Launch(intent, null, 0));
        }

        /// <summary>
        /// For another app's activity the requester is paused until the answer: sign-in answers at once (the account in
        /// MELRIVIK_SOCIAL_ID/_EMAIL, else cancelled), the speech recogniser waits for Speak or Back, anything else is cancelled.
        /// </summary>
        internal static void StartActivityForResult(object requester, Activity activity, Intent intent, int requestCode)
        {
            if (intent.ComponentType != null) { Post(() => Launch(intent, requester, requestCode)); return; }
            External(intent);
            Post(() =>
            {
                if (activity.State == LifecycleState.Resumed) activity.PerformPause();
                pending = new Pending { Requester = requester, Activity = activity, Code = requestCode, Action = intent.Action };
                if (intent.Action == RecognizerIntent.ActionRecognizeSpeech) return;
                var account = intent.Action == Android.Gms.Auth.Api.SignIn.GoogleSignInClient.SignInAction || intent.Action == Xamarin.Facebook.Login.Widget.LoginButton.LoginAction ? SocialAccount() : null;
                Complete(account == null ? Result.Canceled : Result.Ok, account ?? new Intent());
            });
        }

        internal static void Finish(Activity activity)
        {
            activity.IsFinishing = true;
            Post(() => Remove(activity));
        }

        /// <summary>The back key: cancels a cancelable dialog or the pending recogniser, else the activity's OnBackPressed.</summary>
        public static void Back()
        {
            if (Dialog is Dialog dialog) { if (dialog.Cancelable) dialog.Cancel(); }
            else if (pending != null) Complete(Result.Canceled, null);
            else CurrentActivity?.OnBackPressed();
        }

        /// <summary>The speech recogniser's answer to the pending request; false when none is listening.</summary>
        public static bool Speak(string words)
        {
            if (pending?.Action != RecognizerIntent.ActionRecognizeSpeech) return false;
            Complete(Result.Ok, new Intent().PutStringArrayListExtra(RecognizerIntent.ExtraResults, new List<string> { words }));
            return true;
        }

        internal static void Exit(int status)
        {
            WriteLog("I/Process: exit " + status);
            Post(() => { foreach (var a in Activities.SkipLast(1)) Destroy(a, false); });
        }

        private static void Launch(Intent intent, object requester, int requestCode)
        {
            // ClearTask is the only intent flag applied here, and every launch puts a new activity
            // on top. Android also applies flags such as ClearTop and SingleTop, as well as the
            // activity's launch mode.
            if (intent.Flags.HasFlag(ActivityFlags.ClearTask)) foreach (var a in Activities) Destroy(a);
            var previous = CurrentActivity;
            if (previous?.State == LifecycleState.Resumed) previous.PerformPause();
            var next = Create<Activity>(intent.ComponentType);
            next.Intent = intent;
            next.Requester = requester;
            next.RequestCode = requestCode;
            lock (stack) stack.Add(next);
            try
            {
                CrossCurrentActivity.Current.Activity = next;
                next.PerformCreate();
                ActivityCreated?.Invoke(next);
                next.PerformStart();
                Resume(next);
            }
            catch (Exception e)
            {
                // A failure while creating, starting or resuming the new activity is logged, and
                // the previous activity is resumed. On Android the same failure ends the app
                // process.
                WriteLog("E/AndroidRuntime: FATAL EXCEPTION starting " + next.GetType().Name + ": " + e);
                Destroy(next);
                if (previous != null && !previous.IsDestroyed) Resume(previous);
                return;
            }
            if (previous != null && !previous.IsDestroyed)
            {
                previous.PerformStop();
                if (previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true) Destroy(previous);
            }
        }

        private static void Remove(Activity activity)
        {
            if (activity.IsDestroyed) return;
            var wasTop = activity == CurrentActivity;
            if (activity.State == LifecycleState.Resumed) activity.PerformPause();
            lock (stack) stack.Remove(activity);
            if (wasTop && CurrentActivity is Activity next)
            {
                Deliver(activity.Requester, activity.RequestCode, Result.Canceled, null);
                Resume(next);
            }
            Destroy(activity);
        }

        private static void Resume(Activity activity)
        {
            if (activity.State == LifecycleState.Stopped) activity.PerformStart();
            CrossCurrentActivity.Current.Activity = activity;
            activity.PerformResume();
        }

        /// <summary>Ends an activity: finishing (NoHistory, ClearTask, Finish) unless the process dies under it.</summary>
        private static void Destroy(Activity activity, bool finishing = true)
        {
            activity.IsFinishing |= finishing;
            lock (stack) stack.Remove(activity);
            lock (dialogs) dialogs.RemoveAll(d => d.Context == activity);
            if (activity.IsDestroyed) return;
            try
            {
                if (activity.State == LifecycleState.Resumed) activity.PerformPause();
                if (activity.State == LifecycleState.Paused || activity.State == LifecycleState.Started) activity.PerformStop();
            }
            finally { activity.PerformDestroy(); }
        }

        private static void Complete(Result result, Intent data)
        {
            var p = pending;
            pending = null;
            Deliver(p.Requester, p.Code, result, data);
            if (p.Activity == CurrentActivity && p.Activity.State == LifecycleState.Paused) Resume(p.Activity);
        }

        private static void Deliver(object requester, int requestCode, Result result, Intent data)
        {
            if (requester is AndroidX.Fragment.App.Fragment fragment) fragment.OnActivityResult(requestCode, (int)result, data);
            else (requester as Activity)?.PerformActivityResult(requestCode, result, data);
        }

        private static Intent SocialAccount()
        {
            var id = Environment.GetEnvironmentVariable("MELRIVIK_SOCIAL_ID");
            return string.IsNullOrEmpty(id) ? null : new Intent().PutExtra("id", id).PutExtra("email", Environment.GetEnvironmentVariable("MELRIVIK_SOCIAL_EMAIL") ?? "");
        }

        /// <summary>An intent for another app (browser, store, mail, share, settings, sign-in, speech): written to the log, which the device shows.</summary>
        private static void External(Intent intent) => WriteLog("I/ActivityManager: START " + intent);

        private sealed class Pending
        {
            public object Requester;
            public Activity Activity;
            public int Code;
            public string Action;
        }

        internal static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            // Every permission asked for is granted at once, with no dialog. Android asks the user
            // for dangerous permissions, and the user may deny some of them.
            lock (granted) granted.UnionWith(permissions);
            Post(() => activity.OnRequestPermissionsResult(requestCode, permissions, permissions.Select(_ => Permission.Granted).ToArray()));
        }

        internal static bool IsGranted(string permission) { lock (granted) return granted.Contains(permission); }

        #endregion

        #region What the device does on the screen

        /// <summary>Chooses a menu item by id: of an open context menu, else the toolbar's home/up button (android "home"), an options item, or a navigation drawer item.</summary>
        public static bool SelectMenuItem(int id)
        {
            var activity = CurrentActivity;
            if (activity == null) return false;
            if (Dialog is AlertDialog { menuItems: not null } context) return context.menuItems.FirstOrDefault(i => i.ItemId == id) is IMenuItem chosen && context.Press(chosen.TitleFormatted?.ToString());
            if (id == Android.Resource.Id.Home) { activity.HomeAction?.Invoke(); return activity.HomeAction != null; }
            var item = activity.OptionsMenu?.FindItem(id);
            if (item != null && item.IsVisible && item.IsEnabled)
            {
                if (item.ActionView is SearchView search) search.Expand(); else activity.PerformOptionsItem(item);
                return true;
            }
            var nav = Descendants(activity.Window.DecorView).OfType<NavigationView>().FirstOrDefault(n => n.Menu.FindItem(id) != null);
            nav?.Select(nav.Menu.FindItem(id));
            return nav != null;
        }

        /// <summary>Presses a button, list item or clickable text of the top dialog by its text.</summary>
        public static bool PressDialogButton(string text) => Dialog?.Press(text) ?? false;

        /// <summary>A view by id, a shown one first: in the top dialog, the current activity, or its options menu's action views.</summary>
        public static View FindView(int id)
        {
            var menu = CurrentActivity?.OptionsMenu;
            var views = Descendants(Dialog?.ContentView).Concat(Descendants(CurrentActivity?.Window.DecorView)).Where(v => v.Id == id).ToList();
            return views.FirstOrDefault(v => v.IsShown) ?? views.FirstOrDefault()
                ?? (menu == null ? null : Enumerable.Range(0, menu.Size()).Select(i => menu.GetItem(i).ActionView).FirstOrDefault(v => v?.Id == id));
        }

        /// <summary>A tap on link <paramref name="index"/> of a text view whose movement method is LinkMovementMethod: a VIEW intent with its address.</summary>
        public static bool TapLink(TextView view, int index)
        {
            if (view.Links == null || index < 0 || index >= view.Links.Count) return false;
            view.Context.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(view.Links[index])));
            return true;
        }

        /// <summary>Types into a text field (a search view gets the query submitted).</summary>
        public static void Type(View view, string text)
        {
            view.RequestFocus();
            if (view is SearchView search) search.SetQuery(text, true); else ((TextView)view).Text = text;
        }

        public static IEnumerable<View> Descendants(View view) =>
            view == null ? Enumerable.Empty<View>() : new[] { view }.Concat(view is ViewGroup group ? group.Children.ToList().SelectMany(Descendants) : Enumerable.Empty<View>());

        public static IReadOnlyList<string> TakeToasts() { lock (toasts) { var texts = toasts.Select(t => t.Text).ToList(); toasts.Clear(); return texts; } }

        public static IReadOnlyList<string> TakeLog() { lock (log) { var lines = log.ToList(); log.Clear(); return lines; } }

        internal static int WriteLog(string line)
        {
            lock (log) { log.Add(line); if (log.Count > 1000) log.RemoveAt(0); }
            return line.Length;
        }

        internal static void ShowDialog(Dialog dialog) { lock (dialogs) { dialogs.Remove(dialog); dialogs.Add(dialog); } }
        internal static void HideDialog(Dialog dialog) { lock (dialogs) dialogs.Remove(dialog); }
        internal static void ShowToast(Toast toast) { lock (toasts) toasts.Add(toast); }
        internal static void CancelToast(Toast toast) { lock (toasts) toasts.Remove(toast); }

        #endregion

        #region System services

        /// <summary>
        /// Only these three services exist here, and any other name gives null. Android returns a
        /// service object for each service name it defines.
        /// </summary>
        internal static Java.Lang.Object GetSystemService(string name) => name switch
        {
            Context.AlarmService => alarmManager,
            Context.NotificationService => notificationManager,
            Context.InputMethodService => new Android.Views.InputMethods.InputMethodManager(),
            _ => null
        };

        internal static void StartService(Intent intent) => Post(() =>
        {
            Service service;
            var created = false;
            lock (services) if (!services.TryGetValue(intent.ComponentType, out service)) { services[intent.ComponentType] = service = Create<Service>(intent.ComponentType); created = true; }
            if (created) service.OnCreate();
            service.OnStartCommand(intent, 0, ++startId);
        });

        internal static bool StopService(Intent intent)
        {
            lock (services) if (!services.ContainsKey(intent.ComponentType)) return false;
            Post(() => { Service service; lock (services) if (!services.Remove(intent.ComponentType, out service)) return; service.OnDestroy(); });
            return true;
        }

        /// <summary>Delivers a broadcast on the UI loop to a new receiver: the intent's class, else the app's receivers whose [IntentFilter] names the action.</summary>
        public static void SendBroadcast(Intent intent) => Post(() =>
        {
            var receivers = intent.ComponentType != null ? new[] { intent.ComponentType } : TypesOf(AppAssembly).Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t)
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action))).ToArray();
            foreach (var type in receivers) Create<BroadcastReceiver>(type).OnReceive(App, intent);
        });

        /// <summary>A Firebase message with these data: the app's FirebaseMessagingService gets OnMessageReceived.</summary>
        public static void Push(IDictionary<string, string> data) => Messaging(s => s.OnMessageReceived(new RemoteMessage(data)));

        private static void Messaging(Action<FirebaseMessagingService> call) => Post(() =>
        {
            var type = TypesOf(AppAssembly).FirstOrDefault(t => typeof(FirebaseMessagingService).IsAssignableFrom(t) && !t.IsAbstract);
            if (type == null) return;
            var service = Create<FirebaseMessagingService>(type);
            service.OnCreate();
            call(service);
            service.OnDestroy();
        });

        internal static void SetAlarm(PendingIntent operation, long triggerAtMillis, long intervalMillis)
        {
            lock (alarms)
            {
                alarms.RemoveAll(a => a.Operation.SameAs(operation));
                alarms.Add(new Alarm { Operation = operation, Next = triggerAtMillis, Interval = intervalMillis });
            }
        }

        internal static void CancelAlarm(PendingIntent operation) { lock (alarms) alarms.RemoveAll(a => a.Operation.SameAs(operation)); }

        /// <summary>Fires the alarms that are due (all of them with <paramref name="all"/>); returns how many fired.</summary>
        public static int RunDueAlarms(bool all = false)
        {
            // Alarms fire only when this method is called, never by the clock as on Android. Each
            // alarm that fires is set again for now plus its interval. So an alarm with interval 0
            // stays in the list and is due again on the next call, whereas Android drops a
            // one-shot alarm after it fires.
            var now = SystemClock.ElapsedRealtime();
            List<Alarm> due;
            lock (alarms)
            {
                due = alarms.Where(a => all || a.Next <= now).ToList();
                foreach (var a in due) a.Next = now + a.Interval;
            }
            foreach (var a in due) a.Operation.Send();
            return due.Count;
        }

        private sealed class Alarm
        {
            public PendingIntent Operation;
            public long Next, Interval;
        }

        internal static void Notify(int id, Notification notification)
        {
            notification.Id = id;
            lock (notifications)
            {
                var i = notifications.FindIndex(n => n.Id == id);
                if (i >= 0) notifications[i] = notification; else notifications.Add(notification);
            }
            WriteLog("I/NotificationManager: notify " + id + " " + notification);
        }

        /// <summary>Taps the n-th shown notification: starts its intent (and removes it when auto-cancel).</summary>
        public static bool TapNotification(int index)
        {
            Notification notification;
            lock (notifications)
            {
                if (index < 0 || index >= notifications.Count) return false;
                notification = notifications[index];
                if (notification.AutoCancel) notifications.RemoveAt(index);
            }
            notification.ContentIntent?.Send();
            return true;
        }

        #endregion

        #region Reflection

        internal static T Create<T>(System.Type type) where T : class
        {
            try
            {
                var plain = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null);
                return (T)(plain != null ? plain.Invoke(null)
                    : type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(IntPtr), typeof(Android.Runtime.JniHandleOwnership) }, null)
                        .Invoke(new object[] { IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer }));
            }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Throw(e.InnerException); throw; }
        }

        internal static System.Type[] TypesOf(Assembly assembly)
        {
            try { return assembly?.GetTypes() ?? System.Type.EmptyTypes; }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
        }

        private static IEnumerable<System.Type> Designers() =>
            (AppAssembly != null ? new[] { AppAssembly } : AppDomain.CurrentDomain.GetAssemblies())
                .Select(a => a.GetCustomAttribute<Android.Runtime.ResourceDesignerAttribute>() is Android.Runtime.ResourceDesignerAttribute d ? a.GetType(d.FullName) : null)
                .Where(t => t != null);

        #endregion
    }
}
