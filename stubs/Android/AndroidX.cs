// Stand-in of the AndroidX libraries the app calls: AppCompat (activity, toolbar, search view), fragments and pager, RecyclerView, DrawerLayout, CardView, Core compat helpers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Lang;

namespace AndroidX.Fragment.App
{
    public class Fragment : Java.Lang.Object, View.IOnCreateContextMenuListener
    {
        internal bool Primary, Resumed;

        public FragmentActivity Activity { get; internal set; }
        public View View { get; internal set; }

        public static Fragment Instantiate(Context context, string fname) => AndroidHost.Create<Fragment>(Class.ForName(fname));

        public void StartActivityForResult(Intent intent, int requestCode) => AndroidHost.StartActivityForResult(this, Activity, intent, requestCode);
        public void RegisterForContextMenu(View view) => view.SetOnCreateContextMenuListener(this);

        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroyView() { }
        public virtual void OnDestroy() { }
        public virtual void OnActivityResult(int requestCode, int resultCode, Intent data) { }
        public virtual void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo) { }
        public virtual bool OnContextItemSelected(IMenuItem item) => false;
    }

    public class FragmentActivity : Activity
    {
        public FragmentManager SupportFragmentManager => Fragments;
    }

    /// <summary>The activity's fragments; they follow its lifecycle, and only the pager's current one is resumed.</summary>
    public class FragmentManager : Java.Lang.Object
    {
        private readonly Activity activity;
        internal readonly List<Fragment> List = new List<Fragment>();
        internal FragmentManager(Activity activity) { this.activity = activity; }

        internal void Add(Fragment fragment, ViewGroup container)
        {
            List.Add(fragment);
            fragment.Activity = activity as FragmentActivity;
            fragment.OnCreate(null);
            fragment.View = fragment.OnCreateView(LayoutInflater.From(activity), container, null);
            if (fragment.View != null) fragment.OnViewCreated(fragment.View, null);
            fragment.OnStart();
        }

        internal void SetPrimary(Fragment fragment, bool primary)
        {
            fragment.Primary = primary;
            Sync(fragment, activity.State == LifecycleState.Resumed);
        }

        internal void Dispatch(LifecycleState state)
        {
            foreach (var f in List.ToList())
            {
                if (state == LifecycleState.Resumed || state == LifecycleState.Paused) Sync(f, state == LifecycleState.Resumed);
                else if (state == LifecycleState.Started) f.OnStart();
                else if (state == LifecycleState.Stopped) f.OnStop();
                else if (state == LifecycleState.Destroyed)
                {
                    Sync(f, false);
                    if (f.View != null) f.OnDestroyView();
                    f.OnDestroy();
                    List.Remove(f);
                }
            }
        }

        private static void Sync(Fragment f, bool activityResumed)
        {
            var resume = activityResumed && f.Primary;
            if (resume && !f.Resumed) { f.Resumed = true; f.OnResume(); }
            else if (!resume && f.Resumed) { f.Resumed = false; f.OnPause(); }
        }
    }

    /// <summary>Adds each page's fragment view to the pager; each page's fragment is made once.</summary>
    public abstract class FragmentPagerAdapter : AndroidX.ViewPager.Widget.PagerAdapter
    {
        private readonly FragmentManager fragmentManager;
        private readonly Dictionary<int, Fragment> pages = new Dictionary<int, Fragment>();
        private Fragment primary;

        protected FragmentPagerAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        /// <summary>
        /// The behavior argument is ignored. Only the primary page's fragment is ever resumed,
        /// which AndroidX does only for BEHAVIOR_RESUME_ONLY_CURRENT_FRAGMENT.
        /// </summary>
        public FragmentPagerAdapter(FragmentManager fm, int behavior) { fragmentManager = fm; }

        public abstract Fragment GetItem(int position);

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            if (!pages.TryGetValue(position, out var fragment)) pages[position] = fragment = GetItem(position);
            if (!fragmentManager.List.Contains(fragment)) fragmentManager.Add(fragment, container);
            if (fragment.View != null && fragment.View.Parent != container) container.AddView(fragment.View);
            return fragment;
        }

        public override bool IsViewFromObject(View view, Java.Lang.Object @object) => ((Fragment)@object).View == view;

        public override void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            if (@object == primary) return;
            if (primary != null) fragmentManager.SetPrimary(primary, false);
            primary = (Fragment)@object;
            fragmentManager.SetPrimary(primary, true);
        }
    }
}

namespace AndroidX.ViewPager.Widget
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public const int PositionUnchanged = -1;
        public const int PositionNone = -2;

        protected PagerAdapter() { }
        protected PagerAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public abstract int Count { get; }
        public virtual ICharSequence GetPageTitleFormatted(int position) => null;
        public virtual int GetItemPosition(Java.Lang.Object @object) => PositionUnchanged;
        public virtual void RestoreState(IParcelable state, ClassLoader loader) { }
        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) => null;
        public virtual void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object) { }
        public abstract bool IsViewFromObject(View view, Java.Lang.Object @object);
    }

    /// <summary>
    /// Shows its current page and also makes the pages beside it (offscreen page limit 1), filled on the UI loop once the
    /// adapter is set, as a layout pass would.
    /// </summary>
    public class ViewPager : ViewGroup
    {
        private PagerAdapter adapter;
        private int current;
        private Java.Lang.Object primary;

        public ViewPager(Context context) : base(context) { }

        internal event Action<int> PageSelected;

        public PagerAdapter Adapter
        {
            get => adapter;
            set { adapter = value; current = 0; AndroidHost.Post(Populate); }
        }

        public int CurrentItem { get => current; set => SetCurrentItem(value, true); }

        public void SetCurrentItem(int item, bool smoothScroll)
        {
            // An item outside the adapter's range is ignored, and smoothScroll has no effect. The
            // AndroidX ViewPager instead clamps the item to the first or last page and can animate
            // the scroll.
            if (adapter == null || item < 0 || item >= adapter.Count) return;
            var changed = item != current;
            current = item;
            Populate();
            if (changed) PageSelected?.Invoke(item);
        }

        private void Populate()
        {
            if (adapter == null || adapter.Count == 0 || (Context as Activity)?.IsDestroyed == true) return;
            primary = adapter.InstantiateItem(this, current);
            for (var page = current - 1; page <= current + 1; page += 2)
                if (page >= 0 && page < adapter.Count) adapter.InstantiateItem(this, page);
            adapter.SetPrimaryItem(this, current, primary);
        }

        internal override bool Shows(View child) => primary != null && adapter.IsViewFromObject(child, primary);
    }
}

namespace AndroidX.AppCompat.App
{
    using AndroidX.AppCompat.Widget;
    using AndroidX.DrawerLayout.Widget;

    public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
    {
        public ActionBar SupportActionBar { get; private set; }

        public void SetSupportActionBar(Toolbar toolbar)
        {
            SupportActionBar = toolbar == null ? null : new ActionBar(this);
            if (toolbar != null) toolbar.Title ??= Resources.Resolve(GetType().GetCustomAttribute<ActivityAttribute>()?.Label ?? "@string/app_name");
        }
    }

    public class ActionBar : Java.Lang.Object
    {
        private readonly Activity activity;
        internal ActionBar(Activity activity) { this.activity = activity; }

        /// <summary>Shows the up arrow: "menu home" then selects android.R.id.home.</summary>
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) =>
            activity.HomeAction = showHomeAsUp ? () => activity.PerformOptionsItem(new MenuItemImpl { ItemId = global::Android.Resource.Id.Home }) : null;
    }

    /// <summary>The toolbar's home button opens and closes the drawer.</summary>
    public class ActionBarDrawerToggle : Java.Lang.Object, DrawerLayout.IDrawerListener
    {
        public ActionBarDrawerToggle(Activity activity, DrawerLayout drawerLayout, Toolbar toolbar, int openDrawerContentDescRes, int closeDrawerContentDescRes) =>
            activity.HomeAction = () => { if (drawerLayout.IsDrawerOpen(AndroidX.Core.View.GravityCompat.Start)) drawerLayout.CloseDrawer(AndroidX.Core.View.GravityCompat.Start); else drawerLayout.OpenDrawer(AndroidX.Core.View.GravityCompat.Start); };

        /// <summary>
        /// SyncState does nothing here. In AndroidX it sets the toolbar's drawer indicator to match
        /// whether the drawer is open.
        /// </summary>
        public void SyncState() { }
        public void OnDrawerClosed(View drawerView) { }
        public void OnDrawerOpened(View drawerView) { }
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context) { }
        public string Title { get; set; }
    }

    public class AppCompatTextView : TextView { public AppCompatTextView(Context context) : base(context) { } }

    /// <summary>A search field: SetQuery raises QueryTextChange (and QueryTextSubmit when submitted); expanding gives it focus.</summary>
    public class SearchView : LinearLayout
    {
        public class QueryTextChangeEventArgs : EventArgs
        {
            public QueryTextChangeEventArgs(bool handled, string newText) { Handled = handled; NewText = newText; }
            public bool Handled { get; set; }
            public string NewText { get; }
        }

        public class QueryTextSubmitEventArgs : EventArgs
        {
            public QueryTextSubmitEventArgs(bool handled, string query) { Handled = handled; Query = query; }
            public bool Handled { get; set; }
            public string Query { get; }
        }

        private View.IOnFocusChangeListener focusListener;

        public SearchView(Context context) : base(context) { }

        public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;
        public event EventHandler<QueryTextSubmitEventArgs> QueryTextSubmit;
        public bool Iconified { get; private set; } = true;
        public string Query { get; private set; } = "";

        public void SetOnQueryTextFocusChangeListener(View.IOnFocusChangeListener listener) => focusListener = listener;

        public void SetQuery(string query, bool submit)
        {
            // SetQuery expands an iconified view here, while the AndroidX SearchView's setQuery
            // leaves its iconified state alone.
            Expand();
            if ((query ?? "") != Query) { Query = query ?? ""; QueryTextChange?.Invoke(this, new QueryTextChangeEventArgs(true, Query)); }
            // QueryTextSubmit is raised here even for an empty query, while AndroidX submits only
            // a query that is not empty.
            if (submit) QueryTextSubmit?.Invoke(this, new QueryTextSubmitEventArgs(true, Query));
        }

        public void OnActionViewCollapsed()
        {
            if (Query != "") { Query = ""; QueryTextChange?.Invoke(this, new QueryTextChangeEventArgs(true, "")); }
            Iconified = true;
            focusListener?.OnFocusChange(this, false);
        }

        internal void Expand()
        {
            if (!Iconified) return;
            Iconified = false;
            focusListener?.OnFocusChange(this, true);
        }
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        /// <summary>The user grants every permission asked for.</summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) => AndroidHost.RequestPermissions(activity, permissions, requestCode);
    }

    public static class NotificationCompat
    {
        public const string CategoryProgress = "progress";

        public class Builder : Java.Lang.Object
        {
            private readonly Notification notification = new Notification();
            /// <summary>
            /// The context and channel id are ignored, and so are category, icon, lights, vibration
            /// and visibility. Only title, text, auto-cancel and the content intent reach the
            /// notification.
            /// </summary>
            public Builder(Context context, string channelId) { }
            public Builder SetCategory(string category) => this;
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            public Builder SetAutoCancel(bool autoCancel) { notification.AutoCancel = autoCancel; return this; }
            public Builder SetContentIntent(PendingIntent intent) { notification.ContentIntent = intent; return this; }
            public Builder SetLights(int argb, int onMs, int offMs) => this;
            public Builder SetVibrate(long[] pattern) => this;
            public Builder SetVisibility(int visibility) => this;
            /// <summary>
            /// Build returns the same Notification object on every call, whereas AndroidX builds a
            /// new one each time. Builder calls made after Build therefore change a notification
            /// that was already built.
            /// </summary>
            public Notification Build() => notification;
        }
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static int GetColor(Context context, int id) => context.Resources.GetColor(id);
        public static int CheckSelfPermission(Context context, string permission) => (int)(AndroidHost.IsGranted(permission) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied);
    }
}

namespace AndroidX.Core.View
{
    public static class GravityCompat { public const int Start = 8388611; }
}

namespace AndroidX.CardView.Widget
{
    public class CardView : FrameLayout
    {
        public CardView(Context context) : base(context) { }
        /// <summary>
        /// The colour is ignored; in AndroidX this sets the card's background.
        /// </summary>
        public void SetCardBackgroundColor(int color) { }
    }
}

namespace AndroidX.DrawerLayout.Widget
{
    /// <summary>One drawer; it closes after the listeners return (DrawerClosed is posted, as after the closing slide).</summary>
    public class DrawerLayout : ViewGroup
    {
        public interface IDrawerListener
        {
            void OnDrawerClosed(View drawerView);
            void OnDrawerOpened(View drawerView);
        }

        public class DrawerClosedEventArgs : EventArgs
        {
            public DrawerClosedEventArgs(View drawerView) { DrawerView = drawerView; }
            public View DrawerView { get; }
        }

        private readonly List<IDrawerListener> listeners = new List<IDrawerListener>();
        private bool open;

        public DrawerLayout(Context context) : base(context) { }

        public event EventHandler<DrawerClosedEventArgs> DrawerClosed;

        private View Drawer => GetChildAt(ChildCount - 1);
        /// <summary>
        /// Gravity is ignored, since the only drawer is the last child. AndroidX looks up the
        /// drawer whose layout gravity matches.
        /// </summary>
        public bool IsDrawerOpen(int gravity) => open;
        public void AddDrawerListener(IDrawerListener listener) => listeners.Add(listener);

        public void OpenDrawer(int gravity)
        {
            if (open) return;
            open = true;
            // Listeners are told at once. AndroidX calls OnDrawerOpened only after the opening
            // slide has settled.
            foreach (var l in listeners.ToList()) l.OnDrawerOpened(Drawer);
        }

        public void CloseDrawer(int gravity)
        {
            if (!open) return;
            open = false;
            AndroidHost.Post(() =>
            {
                foreach (var l in listeners.ToList()) l.OnDrawerClosed(Drawer);
                DrawerClosed?.Invoke(this, new DrawerClosedEventArgs(Drawer));
            });
        }
    }
}

namespace AndroidX.RecyclerView.Widget
{
    /// <summary>Every item is a row (a child view); rows are (re)bound when read after the adapter was set or notified.</summary>
    public class RecyclerView : ViewGroup
    {
        public abstract class LayoutManager : Java.Lang.Object
        {
            public bool AutoMeasureEnabled { get; set; }
            internal RecyclerView Owner;
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView) { ItemView = itemView; }
            public View ItemView { get; }
            public int AdapterPosition { get; internal set; } = -1;
            public int ItemViewType { get; internal set; }
        }

        public abstract class Adapter : Java.Lang.Object
        {
            internal event Action Changed;
            public abstract int ItemCount { get; }
            public virtual int GetItemViewType(int position) => 0;
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public void NotifyDataSetChanged() => Changed?.Invoke();
        }

        public abstract class OnScrollListener : Java.Lang.Object
        {
            public virtual void OnScrolled(RecyclerView recyclerView, int dx, int dy) { }
        }

        private readonly List<ViewHolder> holders = new List<ViewHolder>();
        private readonly List<OnScrollListener> scrollListeners = new List<OnScrollListener>();
        internal readonly List<ItemTouchHelper> TouchHelpers = new List<ItemTouchHelper>();
        private Adapter adapter;
        private bool dirty;

        public RecyclerView(Context context) : base(context) { }

        public bool HasFixedSize { get; set; }
        /// <summary>
        /// The cache size is ignored here.
        /// </summary>
        public void SetItemViewCacheSize(int size) { }
        /// <summary>A screen holds this many rows; the device prints them all, but scrolling and ChildCount (the rows laid out) follow it.</summary>
        public const int ScreenRows = 10;
        internal int FirstVisible;
        public new int ChildCount => System.Math.Min(Rows.Count, ScreenRows);
        public void SetLayoutManager(LayoutManager layout) { if (layout != null) layout.Owner = this; }
        public Adapter GetAdapter() => adapter;
        public void AddOnScrollListener(OnScrollListener listener) => scrollListeners.Add(listener);
        public void ScrollToPosition(int position) => ScrollTo(position, 0);
        public void SmoothScrollToPosition(int position) => ScrollTo(position, 0);
        public void ScrollBy(int x, int y) => Scrolled(x, y);
        /// <summary>A swipe through the whole list: its last screen of rows comes into view.</summary>
        public void ScrollToEnd() => ScrollTo(int.MaxValue, 1);

        private void ScrollTo(int position, int dy)
        {
            Render();
            FirstVisible = System.Math.Clamp(position, 0, System.Math.Max(0, Children.Count - ScreenRows));
            Scrolled(0, dy);
        }

        public void SetAdapter(Adapter adapter)
        {
            if (this.adapter != null) this.adapter.Changed -= Invalidate;
            this.adapter = adapter;
            if (adapter != null) adapter.Changed += Invalidate;
            holders.Clear();
            RemoveAllViews();
            dirty = true;
        }

        public override IList<View> Rows { get { Render(); return Children; } }

        /// <summary>A swipe on row <paramref name="position"/> for the attached ItemTouchHelpers (direction ItemTouchHelper.Left/Right).</summary>
        public void SwipeRow(int position, int direction)
        {
            Render();
            foreach (var helper in TouchHelpers.ToList()) helper.SwipeCallback.OnSwiped(holders[position], direction);
        }

        private void Invalidate() => dirty = true;

        private void Scrolled(int dx, int dy)
        {
            Render();
            foreach (var l in scrollListeners.ToList()) l.OnScrolled(this, dx, dy);
        }

        private void Render()
        {
            if (!dirty || adapter == null) return;
            dirty = false;
            var count = adapter.ItemCount;
            for (var i = 0; i < count; i++)
            {
                var type = adapter.GetItemViewType(i);
                if (i >= holders.Count || holders[i].ItemViewType != type)
                {
                    var holder = adapter.OnCreateViewHolder(this, type);
                    holder.ItemViewType = type;
                    if (i < holders.Count) holders[i] = holder; else holders.Add(holder);
                }
                holders[i].AdapterPosition = i;
                adapter.OnBindViewHolder(holders[i], i);
            }
            holders.RemoveRange(count, holders.Count - count);
            RemoveAllViews();
            foreach (var h in holders) AddView(h.ItemView);
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;
        public LinearLayoutManager(Context context) { }
        /// <summary>
        /// Orientation is ignored here.
        /// </summary>
        public LinearLayoutManager(Context context, int orientation, bool reverseLayout) { ReverseLayout = reverseLayout; }
        public bool ReverseLayout { get; set; }
        public int FindFirstVisibleItemPosition() => Owner?.FirstVisible ?? 0;
    }

    public class GridLayoutManager : LinearLayoutManager
    {
        /// <summary>
        /// The span count is ignored, so items are treated as one per row. AndroidX places
        /// spanCount items side by side.
        /// </summary>
        public GridLayoutManager(Context context, int spanCount) : base(context) { }
        public GridLayoutManager(Context context, int spanCount, int orientation, bool reverseLayout) : base(context, orientation, reverseLayout) { }
    }

    public class ItemTouchHelper : Java.Lang.Object
    {
        public const int Left = 4;
        public const int Right = 8;

        public abstract class Callback : Java.Lang.Object
        {
            protected Callback() { }
            protected Callback(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
            public abstract bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target);
            public abstract void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction);
        }

        public abstract class SimpleCallback : Callback
        {
            /// <summary>
            /// The drag and swipe directions are ignored: SwipeRow delivers a swipe in any
            /// direction. AndroidX lets the user swipe only in the directions given here.
            /// </summary>
            protected SimpleCallback(int dragDirs, int swipeDirs) { }
            protected SimpleCallback(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        }

        internal readonly Callback SwipeCallback;
        public ItemTouchHelper(Callback callback) { SwipeCallback = callback; }
        public void AttachToRecyclerView(RecyclerView recyclerView) => recyclerView?.TouchHelpers.Add(this);
    }
}
