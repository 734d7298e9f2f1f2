// Stand-in of the phone: runs the app headless on one UI thread, takes typed commands (a person's taps and keys) and prints the screen.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Tracing;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Activity = Android.App.Activity;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using Google.Android.Material.Navigation;

namespace Melrivik.Device
{
    /// <summary>
    /// The app on a phone. Start() launches it; Run(command) does one of: tap &lt;id&gt; [&lt;n&gt;] (n: the text's link) | tap notification &lt;n&gt; | type &lt;id&gt; &lt;text&gt; |
    /// row &lt;listId&gt; &lt;n&gt; | hold &lt;id&gt; [&lt;n&gt;] (long press of a view or row) | scroll &lt;listId&gt; (swipe to the list's end) | menu &lt;itemId&gt; | back | dialog &lt;text&gt; |
    /// speak &lt;words&gt; | push &lt;json&gt; | screen; both return the screen after the app has settled. Rows and notifications count from 1.
    /// One phone at a time: the Android host is one process.
    /// </summary>
    public sealed class Phone
    {
        private static readonly BlockingCollection<Action> uiWork = new BlockingCollection<Action>();
        private static Thread uiThread;
        private static int pendingHttp;
        private static DelayWatch uiDelays;
        private readonly HashSet<Notification> shownNotifications = new HashSet<Notification>();
        private long timerBaseline;

        /// <summary>How long the UI loop must be quiet (and no HTTP request open) before the screen is read.</summary>
        public int QuietMs { get; set; } = 300;
        public int TimerWaitMs { get; set; } = 1200;
        public int TimeoutMs { get; set; } = 30000;

        /// <summary>Boots (the boot broadcast: the app's boot receivers run) and launches the app; its data folder (Personal: $HOME/Documents here) is made when missing, as the phone always has it.</summary>
        public string Start() => OnUiThread(() =>
        {
            Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create);
            timerBaseline = Timer.ActiveCount;
            AndroidHost.Start(typeof(Droid.Setup).Assembly);
            AndroidHost.SendBroadcast(new Android.Content.Intent(Android.Content.Intent.ActionBootCompleted));
            return Settle() + Screen();
        });

        public string Run(string command) => OnUiThread(() =>
        {
            AndroidHost.RunDueAlarms();
            string note;
            try
            {
                note = Execute(command.Trim());
            }
            catch (Exception e)
            {
                note = "! " + command.Trim() + ": " + e.Message + "\n";
            }
            return note + Settle() + Screen();
        });

        /// <summary>Finishes every activity left and lets the app settle.</summary>
        public void Stop() => OnUiThread(() =>
        {
            foreach (var activity in AndroidHost.Activities.Reverse())
                activity.Finish();
            Settle();
            return "";
        });

        private string Execute(string command)
        {
            var words = command.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            var rest = command.Contains(' ') ? command.Substring(command.IndexOf(' ') + 1) : "";
            View view = null;
            if (words.Length > 1 && (words[0] == "tap" || words[0] == "type" || words[0] == "row" || words[0] == "hold" || words[0] == "scroll") && words[1] != "notification")
            {
                view = AndroidHost.FindView(Id(words[1]));
                if (view == null)
                    return "! no view " + words[1] + "\n";
                if (!view.IsShown)
                    return "! not shown: " + words[1] + "\n";
            }
            var n = words.Length > 2 && int.TryParse(words[2], out var number) ? number - 1 : -1;
            bool done;
            switch (words.FirstOrDefault())
            {
                case "tap" when words.Length > 2 && words[1] == "notification":
                    done = AndroidHost.TapNotification(n);
                    break;
                case "tap" when view is TextView text && text.MovementMethod is Android.Text.Method.LinkMovementMethod:
                    done = AndroidHost.TapLink(text, words.Length > 2 ? n : 0);
                    break;
                case "tap" when view != null:
                    done = view.PerformClick();
                    break;
                case "type" when view is TextView || view is SearchView:
                    AndroidHost.Type(view, words.Length > 2 ? words[2] : "");
                    done = true;
                    break;
                case "row" when view?.Rows != null && n >= 0 && n < view.Rows.Count:
                    view.ClickRow(n);
                    done = true;
                    break;
                case "hold" when view != null:
                    done = words.Length < 3 ? view.PerformLongClick() : view.Rows != null && n >= 0 && n < view.Rows.Count && view.Rows[n].PerformLongClick();
                    break;
                case "scroll" when view is AndroidX.RecyclerView.Widget.RecyclerView list:
                    list.ScrollToEnd();
                    done = true;
                    break;
                case "menu" when words.Length > 1:
                    done = AndroidHost.SelectMenuItem(Id(words[1]));
                    break;
                case "back":
                    AndroidHost.Back();
                    done = true;
                    break;
                case "dialog":
                    done = AndroidHost.PressDialogButton(rest);
                    break;
                case "speak":
                    done = AndroidHost.Speak(rest);
                    break;
                case "push":
                    AndroidHost.Push(JsonDocument.Parse(rest).RootElement.EnumerateObject()
                        .ToDictionary(p => p.Name, p => p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.GetRawText()));
                    done = true;
                    break;
                case "screen":
                    done = true;
                    break;
                default:
                    done = false;
                    break;
            }
            return done ? "" : "! nothing happened: " + command + "\n";
        }

        private static int Id(string name) => name == "home" ? Android.Resource.Id.Home : AndroidHost.Resources.GetIdentifier(name, "id", null);

        /// <summary>
        /// Runs the UI loop until it is quiet for QuietMs with no HTTP request open, no Task.Delay begun on the UI thread still
        /// running, and no more timers than after the last settle, or else the timer count has stayed the same for TimerWaitMs
        /// (long-lived or periodic timers); bounded by TimeoutMs.
        /// Returns the screens of the activities shown on the way (and gone again).
        /// </summary>
        private string Settle()
        {
            var passed = new StringBuilder();
            var shown = AndroidHost.CurrentActivity;
            string shownViews = null;
            var clock = Stopwatch.StartNew();
            var timers = Timer.ActiveCount;
            long timersSince = 0;
            while (clock.ElapsedMilliseconds < TimeoutMs)
            {
                var idle = AndroidHost.RunUntilIdle(QuietMs, (int)Math.Max(1, TimeoutMs - clock.ElapsedMilliseconds));
                var delays = uiDelays.Pending;
                var http = Volatile.Read(ref pendingHttp) > 0;
                if (Timer.ActiveCount != timers || http || !idle)
                    (timers, timersSince) = (Timer.ActiveCount, clock.ElapsedMilliseconds);
                if (idle && !http && delays == 0 && (timers <= timerBaseline || clock.ElapsedMilliseconds - timersSince >= TimerWaitMs))
                    break;
                if (AndroidHost.CurrentActivity is Activity activity && activity != shown)
                {
                    passed.Append(shownViews);
                    shownViews = Views(shown = activity);
                }
            }
            if (shown != AndroidHost.CurrentActivity)
                passed.Append(shownViews);
            timerBaseline = Timer.ActiveCount;
            return passed.ToString();
        }

        #region The screen

        private static string Views(Activity activity)
        {
            var text = new StringBuilder("== " + (activity?.GetType().Name ?? "(the app is closed)") + " ==\n");
            if (activity != null)
            {
                Print(text, activity.Window.DecorView, 1);
                var menu = activity.OptionsMenu;
                for (var i = 0; menu != null && i < menu.Size(); i++)
                    PrintMenuItem(text, menu.GetItem(i), 1);
            }
            return text.ToString();
        }

        /// <summary>The current activity's views and menu, an open dialog, then new toasts, notifications, errors, intents that leave the app and what text-to-speech says.</summary>
        private string Screen()
        {
            var text = new StringBuilder(Views(AndroidHost.CurrentActivity));
            if (AndroidHost.Dialog is Dialog dialog)
            {
                text.AppendLine("-- dialog: " + dialog.Title);
                if (dialog is AlertDialog alert)
                {
                    if (!string.IsNullOrEmpty(alert.Message))
                        text.AppendLine("  " + alert.Message);
                    for (var i = 0; i < alert.Items.Count; i++)
                        text.AppendLine("  * " + alert.Items[i] + (alert.IsItemChecked(i) ? " [checked]" : ""));
                }
                Print(text, dialog.ContentView, 1);
                if (dialog is AlertDialog withButtons && withButtons.Buttons.Any())
                    text.AppendLine("  buttons: " + string.Join(" | ", withButtons.Buttons.Select(b => "[" + b.Text + "]")));
            }
            foreach (var toast in AndroidHost.TakeToasts())
                text.AppendLine("toast: " + toast);
            foreach (var notification in AndroidHost.Notifications.Where(shownNotifications.Add))
                text.AppendLine("notification " + (AndroidHost.Notifications.ToList().IndexOf(notification) + 1) + ": " + notification);
            foreach (var line in AndroidHost.TakeLog())
            {
                if (line.StartsWith("E/"))
                    text.AppendLine("error: " + line);
                else if (line.StartsWith("I/TextToSpeech: "))
                    text.AppendLine("spoken: " + line.Substring(16));
                else if (line.StartsWith("I/ActivityManager: START "))
                    text.AppendLine("outside the app: " + line.Substring(25));
            }
            return text.ToString();
        }

        /// <summary>Visible views with an id or a text, indented by depth; list-like views show their rows numbered.</summary>
        private static void Print(StringBuilder text, View view, int depth)
        {
            if (view == null || !view.IsShown)
                return;
            var line = Describe(view);
            if (line != null)
                text.Append(' ', depth * 2).AppendLine(line);
            var inner = line == null ? depth : depth + 1;
            if (view.Rows is IList<View> rows)
            {
                for (var i = 0; i < rows.Count; i++)
                    text.Append(' ', inner * 2).AppendLine(i + 1 + ". " + RowText(rows[i]));
                return;
            }
            if (view is NavigationView navigation)
                for (var i = 0; i < navigation.Menu.Size(); i++)
                    PrintMenuItem(text, navigation.Menu.GetItem(i), inner);
            for (var i = 0; view is ViewGroup group && i < group.ChildCount; i++)
                Print(text, group.GetChildAt(i), inner);
        }

        private static string Describe(View view)
        {
            var id = view.Id == View.NoId ? null : AndroidHost.Resources.GetResourceEntryName(view.Id);
            var content = (view is TextView textView ? textView.Text : (view as Toolbar)?.Title ?? (view as Android.Webkit.WebView)?.Url)?.Replace("\n", "\\n");
            if (id == null && string.IsNullOrEmpty(content))
                return null;
            var line = (id ?? "-") + " " + view.GetType().Name + (string.IsNullOrEmpty(content) ? "" : " \"" + content + "\"");
            if (view is EditText edit && string.IsNullOrEmpty(content) && !string.IsNullOrEmpty(edit.Hint))
                line += " (hint: " + edit.Hint + ")";
            if (view is CompoundButton button)
                line += button.Checked ? " [checked]" : " [unchecked]";
            return line + (view.Enabled ? "" : " [disabled]");
        }

        private static string RowText(View row)
        {
            var texts = AndroidHost.Descendants(row).Where(v => v.IsShown).OfType<TextView>().Select(t => t.Text.Replace("\n", "\\n")).Where(t => !string.IsNullOrEmpty(t));
            return string.Join(" | ", texts) + (row.Selected ? " [selected]" : "") + (row is CompoundButton button && button.Checked ? " [checked]" : "");
        }

        private static void PrintMenuItem(StringBuilder text, IMenuItem item, int depth)
        {
            if (!item.IsVisible)
                return;
            text.Append(' ', depth * 2).AppendLine("menu " + (AndroidHost.Resources.GetResourceEntryName(item.ItemId) ?? "-") + " \"" + item.TitleFormatted + "\""
                + (item.IsChecked ? " [checked]" : "") + (item.IsEnabled ? "" : " [disabled]"));
            for (var i = 0; item.SubMenu != null && i < item.SubMenu.Size(); i++)
                PrintMenuItem(text, item.SubMenu.GetItem(i), depth + 1);
        }

        #endregion

        #region The UI thread

        /// <summary>Runs on the phone's one UI thread (made on first use; it also becomes the Android host's UI thread).</summary>
        private static T OnUiThread<T>(Func<T> work)
        {
            lock (uiWork)
            {
                if (uiThread == null)
                {
                    DiagnosticListener.AllListeners.Subscribe(new HttpWatch());
                    uiDelays = new DelayWatch();
                    uiThread = new Thread(() => { foreach (var action in uiWork.GetConsumingEnumerable()) action(); }) { IsBackground = true, Name = "main" };
                    uiThread.Start();
                }
            }
            var result = new TaskCompletionSource<T>();
            uiWork.Add(() =>
            {
                try { result.SetResult(work()); }
                catch (Exception e) { result.SetException(e); }
            });
            return result.Task.GetAwaiter().GetResult();
        }

        /// <summary>Counts the HTTP requests in flight (from HttpClient's diagnostic events).</summary>
        private sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            public void OnNext(DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    listener.Subscribe(this);
            }

            public void OnNext(KeyValuePair<string, object> e)
            {
                if (e.Key == "System.Net.Http.HttpRequestOut.Start")
                    Interlocked.Increment(ref pendingHttp);
                else if (e.Key == "System.Net.Http.HttpRequestOut.Stop")
                    Interlocked.Decrement(ref pendingHttp);
            }

            public void OnCompleted() { }
            public void OnError(Exception error) { }
        }

        /// <summary>
        /// Counts the Task.Delay waits begun on the UI thread and not yet over (from the TPL's causality events), so a screen is
        /// not read while the app waits (e.g. the start screen's pause) and another wait ending elsewhere does not hide it.
        /// </summary>
        private sealed class DelayWatch : EventListener
        {
            private readonly HashSet<int> pending = new HashSet<int>();

            public int Pending { get { lock (pending) return pending.Count; } }

            protected override void OnEventSourceCreated(EventSource source)
            {
                if (source.Name == "System.Threading.Tasks.TplEventSource")
                    EnableEvents(source, EventLevel.Informational, (EventKeywords)8); // AsyncCausalityOperation
            }

            protected override void OnEventWritten(EventWrittenEventArgs e)
            {
                if (e.EventName == "TraceOperationBegin" && Thread.CurrentThread == uiThread && e.Payload[1] as string == "Task.Delay")
                    lock (pending) pending.Add((int)e.Payload[0]);
                else if (e.EventName == "TraceOperationEnd")
                    lock (pending) pending.Remove((int)e.Payload[0]);
            }
        }

        #endregion
    }
}
