// Stand-in of Android.Views: plain views (id, visibility, enabled, click/long-click, children), layout and menu inflation from the XML in Resources, context menus; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views.Animations;
using Android.Widget;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum GravityFlags { Left = 3, Right = 5, Center = 17 }

    [Flags]
    public enum SoftInput { AdjustResize = 16, AdjustPan = 32 }

    public class MotionEvent : Java.Lang.Object { }

    public class View : Java.Lang.Object
    {
        public const int NoId = -1;

        public interface IOnClickListener { void OnClick(View v); }
        public interface IOnTouchListener { bool OnTouch(View v, MotionEvent e); }
        public interface IOnFocusChangeListener { void OnFocusChange(View v, bool hasFocus); }
        public interface IOnCreateContextMenuListener { void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo); }
        public interface IOnLayoutChangeListener { void OnLayoutChange(View v, int left, int top, int right, int bottom, int oldLeft, int oldTop, int oldRight, int oldBottom); }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled) { Handled = handled; }
            public bool Handled { get; set; }
        }

        private IOnClickListener clickListener;
        private IOnCreateContextMenuListener contextMenuListener;

        public View(Context context) { Context = context; }

        public Context Context { get; }
        public int Id { get; set; } = NoId;
        public ViewGroup Parent { get; internal set; }
        public ViewStates Visibility { get; set; }
        /// <summary>Visible, and so is each parent; a pager shows only its current page.</summary>
        public bool IsShown => Visibility == ViewStates.Visible && (Parent == null || Parent.IsShown && Parent.Shows(this));
        public bool Enabled { get; set; } = true;
        public bool Selected { get; set; }
        /// <summary>The attributes of the layout element the view was inflated from, keyed "android:text", "local:MvxBind", "style".</summary>
        public IDictionary<string, string> XmlAttributes { get; internal set; } = new Dictionary<string, string>();
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public Drawable Background { get; set; }
        /// <summary>
        /// Width and Height are always 0, as nothing is measured or laid out, unlike Android, where
        /// they give the size from the last layout.
        /// </summary>
        public int Width => 0;
        public int Height => 0;
        public Animation Animation { get; private set; }
        /// <summary>
        /// Always null, unlike Android, where an attached view returns its window's token.
        /// </summary>
        public Android.OS.IBinder WindowToken => null;
        public bool HasOnClickListeners => clickListener != null || Click != null;

        public event EventHandler Click;
        public event EventHandler<LongClickEventArgs> LongClick;

        public void SetOnClickListener(IOnClickListener l) => clickListener = l;
        public void SetOnCreateContextMenuListener(IOnCreateContextMenuListener l) => contextMenuListener = l;
        /// <summary>
        /// These calls keep nothing: touch and layout listeners are never called, and background
        /// colour, background resource and padding leave Background and the view unchanged, unlike
        /// Android.
        /// </summary>
        public void SetOnTouchListener(IOnTouchListener l) { }
        public void AddOnLayoutChangeListener(IOnLayoutChangeListener listener) { }
        public void SetBackgroundColor(Color color) { }
        public void SetBackgroundResource(int resid) { }
        public void SetPadding(int left, int top, int right, int bottom) { }
        public void Draw(Canvas canvas) { }
        public void StartAnimation(Animation animation) { Animation = animation; animation.Start(); }
        public void ClearAnimation() => Animation = null;
        /// <summary>
        /// A new animator for each call, whose Cancel does nothing, unlike Android, where a view
        /// returns the same animator every time.
        /// </summary>
        public ViewPropertyAnimator Animate() => new ViewPropertyAnimator();
        public View FindViewById(int id) => Find(id);
        public T FindViewById<T>(int id) where T : View => (T)Find(id);

        /// <summary>
        /// Always succeeds and makes the view the activity's focus, even when it is hidden,
        /// disabled or not focusable, unlike Android, where such a request returns false.
        /// </summary>
        public bool RequestFocus()
        {
            if (Context is Activity activity) activity.CurrentFocus = this;
            return true;
        }

        public void ClearFocus()
        {
            if (Context is Activity activity && activity.CurrentFocus == this) activity.CurrentFocus = null;
        }

        /// <summary>A tap: nothing when disabled; else the click listener and Click handlers.</summary>
        public virtual bool PerformClick()
        {
            // A disabled view gets no click here, unlike Android, where PerformClick calls the
            // click listener whether or not the view is enabled.
            if (!Enabled || !HasOnClickListeners) return false;
            clickListener?.OnClick(this);
            Click?.Invoke(this, EventArgs.Empty);
            return true;
        }

        /// <summary>A long press: the LongClick handlers, else the context menu (shown as a dialog of items).</summary>
        public bool PerformLongClick()
        {
            if (!Enabled) return false;
            var args = new LongClickEventArgs(true);
            if (LongClick != null) { LongClick(this, args); if (args.Handled) return true; }
            return ShowContextMenu();
        }

        public bool ShowContextMenu()
        {
            var activity = Context as Activity ?? AndroidHost.CurrentActivity;
            var menu = new ContextMenuBuilder(Context);
            for (var v = this; v != null; v = v.Parent) v.contextMenuListener?.OnCreateContextMenu(menu, v, null);
            var items = menu.Items.Where(i => i.IsVisible).ToList();
            if (items.Count == 0 || activity == null) return false;
            new AlertDialog(Context) { items = items.Select(i => i.TitleFormatted?.ToString()).ToArray(), itemClick = (s, e) => activity.PerformContextItem(items[e.Which]), menuItems = items.ToArray() }.Show();
            return true;
        }

        /// <summary>For list-like views (lists, tabs, calendar days, drop-downs): the rows as views, read afresh; null for other views.</summary>
        public virtual IList<View> Rows => null;
        /// <summary>Chooses row <paramref name="position"/> of a list-like view.</summary>
        public virtual void ClickRow(int position) => Rows[position].PerformClick();

        protected virtual void OnFinishInflate() { }
        internal void FinishInflate() => OnFinishInflate();
        internal virtual View Find(int id) => id == Id ? this : null;
    }

    public class ViewGroup : View
    {
        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        private readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        internal IList<View> Children => children;
        public int ChildCount => children.Count;
        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;
        public void AddView(View child) => AddView(child, -1);

        public void AddView(View child, int index)
        {
            // A child that already has a parent is moved from it, unlike Android, which throws
            // IllegalStateException unless the child is removed first.
            child.Parent?.RemoveView(child);
            child.Parent = this;
            children.Insert(index < 0 ? children.Count : index, child);
        }

        public void RemoveView(View view) { if (children.Remove(view)) view.Parent = null; }

        public void RemoveAllViews()
        {
            foreach (var child in children) child.Parent = null;
            children.Clear();
        }

        /// <summary>
        /// Searching for NoId (-1) matches any view whose Id is still NoId, unlike Android, where
        /// FindViewById(NoId) gives null.
        /// </summary>
        internal override View Find(int id) => base.Find(id) ?? children.ToList().Select(c => c.Find(id)).FirstOrDefault(v => v != null);
        internal virtual bool Shows(View child) => true;
    }

    public class ViewPropertyAnimator : Java.Lang.Object { public void Cancel() { } }

    public class Window : Java.Lang.Object
    {
        public WindowManagerLayoutParams Attributes { get; set; } = new WindowManagerLayoutParams();
        /// <summary>The root of the window's views (an activity's content view).</summary>
        public View DecorView { get; internal set; }
    }

    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams() : base(MatchParent, MatchParent) { }
        /// <summary>
        /// Only width and height are copied and 0 is always returned, unlike Android, which copies
        /// every set field and returns a mask of the fields that changed.
        /// </summary>
        public int CopyFrom(WindowManagerLayoutParams o) { Width = o.Width; Height = o.Height; return 0; }
    }

    public interface IWindowManager { Display DefaultDisplay { get; } }

    public class Display : Java.Lang.Object
    {
        public void GetMetrics(DisplayMetrics outMetrics)
        {
            var screen = AndroidHost.Resources.DisplayMetrics;
            (outMetrics.WidthPixels, outMetrics.HeightPixels, outMetrics.Density, outMetrics.DensityDpi) = (screen.WidthPixels, screen.HeightPixels, screen.Density, screen.DensityDpi);
        }
    }

    internal sealed class WindowManagerImpl : Java.Lang.Object, IWindowManager { public Display DefaultDisplay { get; } = new Display(); }

    /// <summary>Builds views from Resources/layout/&lt;name&gt;.xml: the tag's last dotted segment names the stand-in class (unknown tags: a plain View or ViewGroup).</summary>
    public class LayoutInflater : Java.Lang.Object
    {
        internal const string AndroidNs = "http://schemas.android.com/apk/res/android";
        private static Dictionary<string, Type> viewTypes;

        /// <summary>Hook for the binding: raised for each inflated view once its children are in place, with the element's attributes (as View.XmlAttributes).</summary>
        public static event Action<View, IDictionary<string, string>> ViewCreated;

        private LayoutInflater(Context context) { Context = context; }
        public Context Context { get; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);
        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = Create(AndroidHost.Resources.Xml(resource).Root);
            if (root == null || !attachToRoot) return view;
            root.AddView(view);
            return root;
        }

        private View Create(XElement element)
        {
            var res = AndroidHost.Resources;
            var a = Attributes(element);
            var view = CreateView(element.Name.LocalName, Context, a, element.HasElements);
            view.XmlAttributes = a;
            if (a.TryGetValue("android:id", out var id) && res.IdOf(id) is int i && i != 0) view.Id = i;
            if (view is TextView text)
            {
                if (a.TryGetValue("android:text", out var t)) text.Text = res.Resolve(t);
                if (a.TryGetValue("android:hint", out var h)) text.Hint = res.Resolve(h);
            }
            if (a.TryGetValue("android:visibility", out var visibility)) view.Visibility = visibility == "gone" ? ViewStates.Gone : visibility == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            if (a.TryGetValue("android:enabled", out var enabled)) view.Enabled = enabled != "false";
            if (view is CompoundButton button && a.TryGetValue("android:checked", out var isChecked)) button.Checked = isChecked == "true";
            view.LayoutParameters = new ViewGroup.LayoutParams(Size(a, "android:layout_width"), Size(a, "android:layout_height"));
            if (view is ViewGroup group) foreach (var child in element.Elements()) group.AddView(Create(child));
            view.FinishInflate();
            ViewCreated?.Invoke(view, a);
            return view;
        }

        /// <summary>
        /// Only match_parent, fill_parent and dp sizes are read; "48dp" at density 2 gives 96,
        /// while px, sp or any other value counts as WrapContent, unlike Android, which converts
        /// each unit.
        /// </summary>
        private static int Size(IDictionary<string, string> a, string name) =>
            !a.TryGetValue(name, out var v) ? ViewGroup.LayoutParams.WrapContent
            : v == "match_parent" || v == "fill_parent" ? ViewGroup.LayoutParams.MatchParent
            : v.EndsWith("dp") && float.TryParse(v[..^2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var dp) ? (int)(dp * AndroidHost.Resources.DisplayMetrics.Density)
            : ViewGroup.LayoutParams.WrapContent;

        /// <summary>Attributes by "android:name" (android namespace), "local:name" (any app namespace such as res-auto) or plain name.</summary>
        internal static Dictionary<string, string> Attributes(XElement element) => element.Attributes().Where(a => !a.IsNamespaceDeclaration).ToDictionary(
            a => (a.Name.NamespaceName == "" ? "" : a.Name.NamespaceName == AndroidNs ? "android:" : "local:") + a.Name.LocalName, a => a.Value);

        /// <summary>A view of the class the tag names, built with (Context, IAttributeSet) when it has that constructor, else (Context).</summary>
        internal static View CreateView(string tag, Context context, IDictionary<string, string> attributes, bool hasChildren = false)
        {
            if (viewTypes == null)
            {
                var types = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
                var own = typeof(View).Assembly;
                foreach (var t in AppDomain.CurrentDomain.GetAssemblies().Where(asm => asm == own || asm.GetReferencedAssemblies().Any(r => r.Name == own.GetName().Name))
                    .OrderBy(asm => asm == own ? 0 : 1).SelectMany(AndroidHost.TypesOf)
                    .Where(t => typeof(View).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters))
                {
                    types.TryAdd(t.FullName, t);
                    types.TryAdd(t.Name, t);
                }
                viewTypes = types;
            }
            // Unlike Android, where an unknown tag makes inflation throw InflateException, an
            // unknown tag here gives a plain view rather than failing.
            var type = viewTypes.TryGetValue(tag, out var found) || viewTypes.TryGetValue(tag.Split('.').Last(), out found) ? found : hasChildren ? typeof(ViewGroup) : typeof(View);
            return type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) }) is var withAttributes && withAttributes != null
                ? (View)withAttributes.Invoke(new object[] { context, new AttributeSet(attributes) })
                : (View)Activator.CreateInstance(type, context);
        }

        private sealed class AttributeSet : IAttributeSet
        {
            private readonly IDictionary<string, string> attributes;
            public AttributeSet(IDictionary<string, string> attributes) { this.attributes = attributes; }
            public string GetAttributeValue(string namespaceUri, string name) =>
                attributes.TryGetValue((namespaceUri == AndroidNs ? "android:" : "local:") + name, out var v) ? v : null;
        }
    }

    public interface IMenu
    {
        IMenuItem FindItem(int id);
        IMenuItem GetItem(int index);
        int Size();
    }

    public interface ISubMenu : IMenu { }
    public interface IContextMenu : IMenu { }
    public interface IContextMenuContextMenuInfo { }
    public interface IMenuItemOnMenuItemClickListener { bool OnMenuItemClick(IMenuItem item); }

    public interface IMenuItem
    {
        int ItemId { get; }
        Java.Lang.ICharSequence TitleFormatted { get; }
        Drawable Icon { get; }
        View ActionView { get; }
        bool IsVisible { get; }
        bool IsEnabled { get; }
        bool IsChecked { get; }
        ISubMenu SubMenu { get; }
        IMenuItem SetTitle(string title);
        IMenuItem SetOnMenuItemClickListener(IMenuItemOnMenuItemClickListener menuItemClickListener);
    }

    internal class MenuBuilder : Java.Lang.Object, IMenu
    {
        internal readonly List<MenuItemImpl> Items = new List<MenuItemImpl>();
        public MenuBuilder(Context context) { Context = context; }
        public Context Context { get; }
        public IMenuItem FindItem(int id) => Items.Select(i => i.ItemId == id ? i : i.SubMenu?.FindItem(id)).FirstOrDefault(i => i != null);
        public IMenuItem GetItem(int index) => Items[index];
        public int Size() => Items.Count;
    }

    internal sealed class SubMenuBuilder : MenuBuilder, ISubMenu { public SubMenuBuilder(Context context) : base(context) { } }
    internal sealed class ContextMenuBuilder : MenuBuilder, IContextMenu { public ContextMenuBuilder(Context context) : base(context) { } }

    internal sealed class MenuItemImpl : Java.Lang.Object, IMenuItem
    {
        private IMenuItemOnMenuItemClickListener listener;
        public int ItemId { get; set; }
        public Java.Lang.ICharSequence TitleFormatted { get; set; }
        public Drawable Icon { get; } = new Drawable();
        public View ActionView { get; set; }
        public bool IsVisible { get; set; } = true;
        public bool IsEnabled { get; set; } = true;
        public bool IsCheckable { get; set; }
        public bool IsChecked { get; set; }
        public ISubMenu SubMenu { get; set; }
        public IMenuItem SetTitle(string title) { TitleFormatted = new Java.Lang.String(title); return this; }
        public IMenuItem SetOnMenuItemClickListener(IMenuItemOnMenuItemClickListener menuItemClickListener) { listener = menuItemClickListener; return this; }
        internal bool InvokeListener() => listener?.OnMenuItemClick(this) ?? false;
    }

    /// <summary>Fills a menu from Resources/menu/&lt;name&gt;.xml: items (id, title, visible, enabled, checkable, checked, actionViewClass), groups, sub-menus.</summary>
    public class MenuInflater : Java.Lang.Object
    {
        private readonly Context context;
        public MenuInflater(Context context) { this.context = context; }

        public void Inflate(int menuRes, IMenu menu) => Fill((MenuBuilder)menu, AndroidHost.Resources.Xml(menuRes).Root, false);

        private void Fill(MenuBuilder menu, XElement element, bool checkable)
        {
            var res = AndroidHost.Resources;
            foreach (var child in element.Elements())
            {
                var a = LayoutInflater.Attributes(child);
                if (child.Name.LocalName == "group") { Fill(menu, child, a.TryGetValue("android:checkableBehavior", out var b) && b != "none"); continue; }
                if (child.Name.LocalName != "item") continue;
                var item = new MenuItemImpl
                {
                    ItemId = a.TryGetValue("android:id", out var id) ? res.IdOf(id) : 0,
                    IsVisible = !a.TryGetValue("android:visible", out var visible) || visible != "false",
                    IsEnabled = !a.TryGetValue("android:enabled", out var enabled) || enabled != "false",
                    IsCheckable = checkable || (a.TryGetValue("android:checkable", out var c) && c == "true"),
                    IsChecked = a.TryGetValue("android:checked", out var ch) && ch == "true",
                };
                item.SetTitle(res.Resolve(a.TryGetValue("android:title", out var title) ? title : null));
                if (a.TryGetValue("local:actionViewClass", out var viewClass))
                {
                    item.ActionView = LayoutInflater.CreateView(viewClass, context, new Dictionary<string, string>());
                    item.ActionView.Id = item.ItemId;
                }
                if (child.Elements().FirstOrDefault(e => e.Name.LocalName == "menu") is XElement sub)
                {
                    var subMenu = new SubMenuBuilder(context);
                    Fill(subMenu, sub, false);
                    item.SubMenu = subMenu;
                }
                menu.Items.Add(item);
            }
        }
    }
}

namespace Android.Views.Animations
{
    public interface IInterpolator { }

    public class AccelerateInterpolator : Java.Lang.Object, IInterpolator { }

    /// <summary>Runs in no time: AnimationEnd is posted as soon as it starts.</summary>
    public class Animation : Java.Lang.Object
    {
        public class AnimationEndEventArgs : EventArgs
        {
            public AnimationEndEventArgs(Animation animation) { Animation = animation; }
            public Animation Animation { get; }
        }

        public bool HasStarted { get; private set; }
        public long Duration { get; set; }
        public IInterpolator Interpolator { get; set; }
        public event EventHandler<AnimationEndEventArgs> AnimationEnd;

        internal void Start()
        {
            HasStarted = true;
            AndroidHost.Post(() => AnimationEnd?.Invoke(this, new AnimationEndEventArgs(this)));
        }
    }

    public class AlphaAnimation : Animation { public AlphaAnimation(float fromAlpha, float toAlpha) { } }

    public static class AnimationUtils
    {
        /// <summary>
        /// The id is ignored and a plain Animation is returned, unlike Android, which loads the
        /// animation resource and throws NotFoundException for an unknown id.
        /// </summary>
        public static Animation LoadAnimation(Context context, int id) => new Animation();
    }
}

namespace Android.Views.InputMethods
{
    [Flags] public enum ShowFlags { Implicit = 1 }
    [Flags] public enum HideSoftInputFlags { None = 0 }

    /// <summary>There is no soft keyboard.</summary>
    public class InputMethodManager : Java.Lang.Object
    {
        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags) => true;
        public bool ShowSoftInput(View view, ShowFlags flags) => true;
    }
}
