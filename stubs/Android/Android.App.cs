// Stand-in of Android.App (Activity, Application, Service, dialogs, notifications, alarms): lifecycle driven by AndroidHost.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public string Label { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
        public bool Enabled { get; set; }
        public bool DirectBootAware { get; set; }
        public bool Exported { get; set; }
        public string Icon { get; set; }
        public string Label { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
    }

    internal enum LifecycleState { Initialized, Created, Started, Resumed, Paused, Stopped, Destroyed }

    public class Activity : Context, View.IOnCreateContextMenuListener
    {
        private bool menuCreated;
        internal LifecycleState State;
        internal object Requester;
        internal int RequestCode;
        internal Action HomeAction;
        private AndroidX.Fragment.App.FragmentManager fragments;

        public Intent Intent { get; set; }
        public Window Window { get; } = new Window();
        public IWindowManager WindowManager => AndroidHost.WindowManager;
        public View CurrentFocus { get; internal set; }
        public MenuInflater MenuInflater => new MenuInflater(this);
        /// <summary>The options menu as last built by OnCreateOptionsMenu/OnPrepareOptionsMenu (null: none shown).</summary>
        public IMenu OptionsMenu { get; private set; }
        public bool IsFinishing { get; internal set; }
        public bool IsDestroyed => State == LifecycleState.Destroyed;
        internal AndroidX.Fragment.App.FragmentManager Fragments => fragments ??= new AndroidX.Fragment.App.FragmentManager(this);

        public void RunOnUiThread(Action action) { if (AndroidHost.IsUiThread) action(); else AndroidHost.Post(action); }
        public void StartActivityForResult(Intent intent, int requestCode) => AndroidHost.StartActivityForResult(this, this, intent, requestCode);
        public virtual void Finish() => AndroidHost.Finish(this);
        public virtual void SetContentView(int layoutResID) => SetContentView(LayoutInflater.From(this).Inflate(layoutResID, null));
        public virtual void SetContentView(View view) => Window.DecorView = view;
        public View FindViewById(int id) => Window.DecorView?.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
        public void InvalidateOptionsMenu() => AndroidHost.Post(() => { if (menuCreated && !IsDestroyed) CreateOptionsMenu(); });
        public void RegisterForContextMenu(View view) => view.SetOnCreateContextMenuListener(this);
        /// <summary>
        /// Always false in this stub; Android returns true after the user has denied the permission
        /// without choosing not to be asked again.
        /// </summary>
        public bool ShouldShowRequestPermissionRationale(string permission) => false;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual void OnCreate(Bundle savedInstanceState, PersistableBundle persistentState) => OnCreate(savedInstanceState);
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }
        public virtual void OnBackPressed() => Finish();
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo) { }
        public virtual bool OnContextItemSelected(IMenuItem item) => false;
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }

        /// <summary>
        /// OnCreate always gets a null bundle here, while Android passes the saved state when an
        /// activity is recreated.
        /// </summary>
        internal void PerformCreate() { State = LifecycleState.Created; OnCreate(null); }
        internal void PerformStart() { OnStart(); State = LifecycleState.Started; fragments?.Dispatch(LifecycleState.Started); }
        internal void PerformResume() { OnResume(); State = LifecycleState.Resumed; fragments?.Dispatch(LifecycleState.Resumed); if (!menuCreated) CreateOptionsMenu(); }
        internal void PerformPause() { fragments?.Dispatch(LifecycleState.Paused); OnPause(); State = LifecycleState.Paused; }
        internal void PerformStop() { fragments?.Dispatch(LifecycleState.Stopped); OnStop(); State = LifecycleState.Stopped; }
        internal void PerformDestroy() { fragments?.Dispatch(LifecycleState.Destroyed); OnDestroy(); State = LifecycleState.Destroyed; }
        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        private void CreateOptionsMenu()
        {
            menuCreated = true;
            var menu = new MenuBuilder(this);
            OptionsMenu = OnCreateOptionsMenu(menu) && OnPrepareOptionsMenu(menu) ? menu : null;
        }

        /// <summary>An options item chosen: its own click listener first, then OnOptionsItemSelected.</summary>
        internal bool PerformOptionsItem(IMenuItem item) => ((MenuItemImpl)item).InvokeListener() || OnOptionsItemSelected(item);

        /// <summary>A context item chosen: its own click listener, then the activity, then its fragments.</summary>
        internal bool PerformContextItem(IMenuItem item) =>
            ((MenuItemImpl)item).InvokeListener() || OnContextItemSelected(item) || (fragments?.List.ToList().Any(f => f.OnContextItemSelected(item)) ?? false);
    }

    public class Application : Context
    {
        public Application() { }
        protected Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public static Context Context => AndroidHost.App;
        public virtual void OnCreate() { }
    }

    public enum StartCommandResult { Sticky = 1 }
    [Flags] public enum StartCommandFlags { Redelivery = 1 }

    public abstract class Service : Context
    {
        public abstract IBinder OnBind(Intent intent);
        public virtual void OnCreate() { }
        public virtual StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public virtual void OnDestroy() { }
    }

    /// <summary>A window on top of the activity; while shown, AndroidHost.Dialog is the top one.</summary>
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        private IDialogInterfaceOnShowListener showListener;
        internal bool Cancelable = true;

        public Dialog(Context context) { Context = context; }
        public Context Context { get; }
        public string Title { get; private set; }
        /// <summary>The custom view set with SetView, if any.</summary>
        public View ContentView { get; protected set; }
        public bool IsShowing { get; private set; }
        public Window Window { get; } = new Window();
        public event EventHandler CancelEvent;

        public void SetTitle(string title) => Title = title;
        public void SetCancelable(bool flag) => Cancelable = flag;
        /// <summary>
        /// Ignored in this stub; on Android a true flag lets a touch outside the dialog cancel it.
        /// </summary>
        public void SetCanceledOnTouchOutside(bool cancel) { }
        public void SetOnShowListener(IDialogInterfaceOnShowListener listener) => showListener = listener;

        public void Show()
        {
            if (IsShowing) return;
            IsShowing = true;
            OnShowing();
            AndroidHost.ShowDialog(this);
            if (showListener != null) AndroidHost.Post(() => showListener.OnShow(this));
        }

        /// <summary>
        /// Hide and Dismiss do the same thing here. On Android, Hide only makes the window
        /// invisible and keeps it for a later Show, while Dismiss removes it.
        /// </summary>
        public void Hide() { IsShowing = false; AndroidHost.HideDialog(this); }
        public void Dismiss() => Hide();
        public void Cancel() { CancelEvent?.Invoke(this, EventArgs.Empty); Dismiss(); }

        internal virtual void OnShowing() { }

        /// <summary>Presses the enabled, visible view in the custom view whose text is <paramref name="text"/>.</summary>
        internal virtual bool Press(string text) =>
            (ContentView == null ? null : AndroidHost.Descendants(ContentView).OfType<TextView>().FirstOrDefault(t => t.Text == text && t.Visibility == ViewStates.Visible && t.HasOnClickListeners))?.PerformClick() ?? false;
    }

    public class AlertDialog : Dialog
    {
        private readonly SortedDictionary<int, (string Text, EventHandler<DialogClickEventArgs> Handler)> buttonDefs = new SortedDictionary<int, (string, EventHandler<DialogClickEventArgs>)>();
        private readonly Dictionary<int, Button> buttons = new Dictionary<int, Button>();
        internal string[] items;
        internal bool[] checkedItems;
        internal int checkedItem = -1;
        internal bool singleChoice;
        internal EventHandler<DialogClickEventArgs> itemClick;
        internal IList<IMenuItem> menuItems;
        internal EventHandler<DialogMultiChoiceClickEventArgs> multiChoiceClick;

        internal AlertDialog(Context context) : base(context) { }

        public string Message { get; private set; }
        /// <summary>List items (plain, single or multi choice); IsItemChecked tells their state.</summary>
        public IReadOnlyList<string> Items => items ?? Array.Empty<string>();
        public IEnumerable<Button> Buttons => buttons.Values;
        public bool IsItemChecked(int position) => checkedItems?[position] ?? checkedItem == position;

        public void SetMessage(string message) => Message = message;
        public void SetView(View view) => ContentView = view;
        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler) => buttonDefs[whichButton] = (text, handler);
        public Button GetButton(int whichButton) => buttons.TryGetValue(whichButton, out var b) ? b : null;

        internal override void OnShowing()
        {
            buttons.Clear();
            foreach (var def in buttonDefs)
            {
                var button = new Button(Context) { Text = def.Value.Text };
                button.Click += (s, e) => { def.Value.Handler?.Invoke(this, new DialogClickEventArgs(def.Key)); Dismiss(); };
                buttons[def.Key] = button;
            }
        }

        internal override bool Press(string text)
        {
            var button = buttons.Values.FirstOrDefault(b => b.Text == text);
            if (button != null) return button.PerformClick();
            var i = Array.IndexOf(items ?? Array.Empty<string>(), text);
            if (i < 0) return base.Press(text);
            if (checkedItems != null) { checkedItems[i] = !checkedItems[i]; multiChoiceClick?.Invoke(this, new DialogMultiChoiceClickEventArgs(i, checkedItems[i])); }
            else if (singleChoice) { checkedItem = i; itemClick?.Invoke(this, new DialogClickEventArgs(i)); }
            else { itemClick?.Invoke(this, new DialogClickEventArgs(i)); Dismiss(); }
            return true;
        }

        public class Builder : Java.Lang.Object
        {
            private readonly AlertDialog dialog;
            public Builder(Context context) { dialog = new AlertDialog(context); }
            /// <summary>
            /// The theme id is dropped in this stub; Android styles the dialog with it.
            /// </summary>
            public Builder(Context context, int themeResId) : this(context) { }

            public Builder SetCancelable(bool cancelable) { dialog.SetCancelable(cancelable); return this; }
            public Builder SetTitle(string title) { dialog.SetTitle(title); return this; }
            public Builder SetView(View view) { dialog.SetView(view); return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.SetButton((int)DialogButtonType.Positive, text, handler); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.SetButton((int)DialogButtonType.Negative, text, handler); return this; }
            /// <summary>
            /// Create returns the same dialog on every call in this stub, while Android builds a
            /// new one each time.
            /// </summary>
            public AlertDialog Create() => dialog;

            public Builder SetMultiChoiceItems(Java.Lang.ICharSequence[] items, bool[] checkedItems, EventHandler<DialogMultiChoiceClickEventArgs> handler)
            {
                dialog.items = items.Select(i => i.ToString()).ToArray();
                dialog.checkedItems = checkedItems ?? new bool[items.Length];
                dialog.multiChoiceClick = handler;
                return this;
            }

            public Builder SetSingleChoiceItems(Java.Lang.ICharSequence[] items, int checkedItem, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.items = items.Select(i => i.ToString()).ToArray();
                dialog.checkedItem = checkedItem;
                dialog.singleChoice = true;
                dialog.itemClick = handler;
                return this;
            }
        }
    }

    public class Notification : Java.Lang.Object
    {
        public int Id { get; internal set; }
        public string Title { get; internal set; }
        public string Text { get; internal set; }
        public PendingIntent ContentIntent { get; internal set; }
        public bool AutoCancel { get; internal set; }
        public override string ToString() => Title + ": " + Text;
    }

    public enum NotificationImportance { Default = 3 }
    public enum NotificationVisibility { Public = 1 }

    public class NotificationChannel : Java.Lang.Object
    {
        /// <summary>
        /// Name and importance are dropped, and EnableVibration, EnableLights and
        /// SetVibrationPattern do nothing in this stub; Android keeps all of them as channel
        /// settings.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; }
        public string Id { get; }
        public void EnableVibration(bool vibration) { }
        public void EnableLights(bool lights) { }
        public void SetVibrationPattern(long[] pattern) { }
    }

    public class NotificationManager : Java.Lang.Object
    {
        private readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();
        public NotificationChannel GetNotificationChannel(string channelId) { lock (channels) return channels.TryGetValue(channelId, out var c) ? c : null; }
        public void CreateNotificationChannel(NotificationChannel channel) { lock (channels) channels[channel.Id] = channel; }
        public void Notify(int id, Notification notification) => AndroidHost.Notify(id, notification);
    }

    [Flags] public enum PendingIntentFlags { CancelCurrent = 0x10000000 }

    /// <summary>An intent to run later: an activity to start or a broadcast to deliver.</summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        private readonly Intent intent;
        private readonly bool broadcast;
        private PendingIntent(Intent intent, bool broadcast) { this.intent = intent; this.broadcast = broadcast; }

        /// <summary>
        /// Both factories drop the request code and the flags, so CancelCurrent does nothing here.
        /// On Android the request code is part of a pending intent's identity, and CancelCurrent
        /// cancels a matching pending intent first.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(intent, false);
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(intent, true);

        public void Send() { if (broadcast) AndroidHost.SendBroadcast(intent); else AndroidHost.StartActivity(intent); }
        /// <summary>
        /// Matches on kind, component type and action only; Android also compares request code,
        /// data, type and categories.
        /// </summary>
        internal bool SameAs(PendingIntent other) => other.broadcast == broadcast && other.intent.ComponentType == intent.ComponentType && other.intent.Action == intent.Action;
    }

    public enum AlarmType { ElapsedRealtimeWakeup = 2 }

    /// <summary>Alarms fire when the device calls AndroidHost.RunDueAlarms.</summary>
    public class AlarmManager : Java.Lang.Object
    {
        /// <summary>
        /// The alarm type is ignored in this stub.
        /// </summary>
        public void SetRepeating(AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation) => AndroidHost.SetAlarm(operation, triggerAtMillis, intervalMillis);
        public void Cancel(PendingIntent operation) => AndroidHost.CancelAlarm(operation);
    }
}
