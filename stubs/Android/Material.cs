// Stand-in of Google.Android.Material (tabs, navigation drawer menu, text fields, app bar): plain views.
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Views;
using Android.Widget;
using AndroidX.DrawerLayout.Widget;
using AndroidX.ViewPager.Widget;

namespace Google.Android.Material.Tabs
{
    /// <summary>Its tabs (text views titled by the pager's adapter) are its rows; choosing one turns the pager to that page.</summary>
    public class TabLayout : ViewGroup
    {
        public TabLayout(Context context) : base(context) { }

        public ColorStateList TabRippleColor { get; set; }
        public override IList<View> Rows => Children;

        public void SetupWithViewPager(ViewPager viewPager) => SetupWithViewPager(viewPager, true);

        /// <summary>
        /// The autoRefresh argument is ignored here, so tabs are built once from the adapter's
        /// current pages, whereas Material's TabLayout with autoRefresh true rebuilds them when the
        /// adapter's data set changes.
        /// </summary>
        public void SetupWithViewPager(ViewPager viewPager, bool autoRefresh)
        {
            RemoveAllViews();
            for (var i = 0; i < viewPager.Adapter.Count; i++)
            {
                var page = i;
                var tab = new TextView(Context) { Text = viewPager.Adapter.GetPageTitleFormatted(i)?.ToString() };
                tab.Click += (s, e) => viewPager.CurrentItem = page;
                AddView(tab);
            }
            Select(viewPager.CurrentItem);
            viewPager.PageSelected += Select;
        }

        private void Select(int position) { for (var i = 0; i < ChildCount; i++) GetChildAt(i).Selected = i == position; }
    }
}

namespace Google.Android.Material.Navigation
{
    /// <summary>Shows the menu named by its app:menu attribute; choosing an item opens its drawer and tells the listener.</summary>
    public class NavigationView : FrameLayout
    {
        public interface IOnNavigationItemSelectedListener { bool OnNavigationItemSelected(IMenuItem item); }

        private IOnNavigationItemSelectedListener listener;

        public NavigationView(Context context) : base(context) { Menu = new MenuBuilder(context); }

        public IMenu Menu { get; }

        public void SetNavigationItemSelectedListener(IOnNavigationItemSelectedListener listener) => this.listener = listener;

        protected override void OnFinishInflate()
        {
            if (XmlAttributes.TryGetValue("local:menu", out var menu)) new MenuInflater(Context).Inflate(AndroidHost.Resources.IdOf(menu), Menu);
        }

        /// <summary>
        /// Material's NavigationView leaves any DrawerLayout alone when an item is chosen; this
        /// stub first opens its parent drawer.
        /// </summary>
        internal void Select(IMenuItem item)
        {
            (Parent as DrawerLayout)?.OpenDrawer(AndroidX.Core.View.GravityCompat.Start);
            if (listener?.OnNavigationItemSelected(item) != true || !((MenuItemImpl)item).IsCheckable) return;
            foreach (var i in ((MenuBuilder)Menu).Items) i.IsChecked = i == item;
        }
    }
}

namespace Google.Android.Material.TextField
{
    public class TextInputEditText : EditText { public TextInputEditText(Context context) : base(context) { } }

    public class TextInputLayout : LinearLayout
    {
        public TextInputLayout(Context context) : base(context) { }
        public string Hint { get; set; }

        protected override void OnFinishInflate()
        {
            if (XmlAttributes.TryGetValue("android:hint", out var hint)) Hint = AndroidHost.Resources.Resolve(hint);
        }
    }
}

namespace Google.Android.Material.AppBar
{
    /// <summary>
    /// No orientation is set here, so it keeps LinearLayout's default, whereas Material's
    /// AppBarLayout always lays its children out vertically.
    /// </summary>
    public class AppBarLayout : LinearLayout { public AppBarLayout(Context context) : base(context) { } }
}
