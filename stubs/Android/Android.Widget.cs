// Stand-in of Android.Widget and Android.Webkit: text, buttons, checkable buttons, images, layouts, adapter-backed lists, toasts; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Java.Lang;

namespace Android.Widget
{
    public enum Orientation { Horizontal = 0, Vertical = 1 }
    public enum ToastLength { Short = 0, Long = 1 }

    public class TextView : View
    {
        private string text = "";
        public TextView(Context context) : base(context) { }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public virtual string Text
        {
            get => text;
            set
            {
                value ??= "";
                Links = null;
                // Setting the same text again raises no TextChanged here, unlike Android, which
                // reports a change on every set.
                if (value == text) return;
                text = value;
                TextChanged?.Invoke(this, new TextChangedEventArgs(value));
            }
        }

        public ICharSequence TextFormatted { get => new Java.Lang.String(Text); set { Text = value?.ToString(); Links = (value as Html.Spanned)?.Links; } }
        /// <summary>The addresses of the text's links (from Html.FromHtml), in order.</summary>
        internal IReadOnlyList<string> Links { get; private set; }
        public string Hint { get; set; }
        public IMovementMethod MovementMethod { get; set; }
        public float TextSize { get; set; }
        public void SetTextColor(Color color) { }
        public void SetTextColor(ColorStateList colors) { }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
        public void SetSelection(int index) { }
    }

    public class Button : TextView { public Button(Context context) : base(context) { } }

    /// <summary>A tap toggles Checked (raising CheckedChange), then runs the click handlers.</summary>
    public class CompoundButton : Button
    {
        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }

        private bool isChecked;
        public CompoundButton(Context context) : base(context) { }
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public bool Checked
        {
            get => isChecked;
            set { if (value == isChecked) return; isChecked = value; CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value)); }
        }

        public override bool PerformClick()
        {
            // A disabled button refuses the click here, unlike Android, whose PerformClick still
            // runs. An enabled one always returns true here, where Android returns whether a click
            // listener ran.
            if (!Enabled) return false;
            Checked = !Checked;
            base.PerformClick();
            return true;
        }
    }

    public class CheckBox : CompoundButton { public CheckBox(Context context) : base(context) { } }
    public class Switch : CompoundButton { public Switch(Context context) : base(context) { } }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public int ImageAlpha { get; set; } = 255;
        public void SetImageResource(int resId) { }
        public void SetImageBitmap(Bitmap bm) { }
        public void SetColorFilter(ColorFilter cf) { }
        public void SetColorFilter(Color color) { }
        public void SetColorFilter(Color color, PorterDuff.Mode mode) { }
        public void ClearColorFilter() { }
    }

    public class LinearLayout : ViewGroup
    {
        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public GravityFlags Gravity { get; set; }
        }

        public LinearLayout(Context context) : base(context) { }
        public Orientation Orientation { get; set; }
        public void SetGravity(GravityFlags gravity) { }
        public void SetHorizontalGravity(GravityFlags horizontalGravity) { }
    }

    public class FrameLayout : ViewGroup { public FrameLayout(Context context) : base(context) { } }
    public class RelativeLayout : ViewGroup { public RelativeLayout(Context context) : base(context) { } }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
        public bool Indeterminate { get; set; }
        public Drawable IndeterminateDrawable { get; } = new Drawable();
        public int Progress { get; set; }
        public int Max { get; set; } = 100;
    }

    public abstract class BaseAdapter : Java.Lang.Object
    {
        internal event Action Changed;
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public void NotifyDataSetChanged() => Changed?.Invoke();
    }

    public interface IFilterable { Filter Filter { get; } }

    public abstract class Filter : Java.Lang.Object
    {
        public class FilterResults : Java.Lang.Object
        {
            public Java.Lang.Object Values { get; set; }
            public int Count { get; set; }
        }

        protected abstract FilterResults PerformFiltering(ICharSequence constraint);
        protected abstract void PublishResults(ICharSequence constraint, FilterResults results);
        /// <summary>
        /// Filtering and publishing both run at once on the caller's thread, unlike Android, which
        /// filters on a worker thread and publishes later on the UI thread.
        /// </summary>
        public void InvokeFilter(ICharSequence constraint) => PublishResults(constraint, PerformFiltering(constraint));
    }

    /// <summary>Rows of an adapter: its views for every position, built again after NotifyDataSetChanged.</summary>
    internal sealed class AdapterRows
    {
        private readonly View owner;
        private BaseAdapter adapter;
        private List<View> rows;
        public AdapterRows(View owner) { this.owner = owner; }

        public BaseAdapter Adapter
        {
            get => adapter;
            set { if (adapter != null) adapter.Changed -= Reset; adapter = value; if (adapter != null) adapter.Changed += Reset; Reset(); }
        }

        /// <summary>
        /// Every row's view is built at once and convertView is always null, unlike an Android
        /// list, which builds only the visible rows and reuses old ones.
        /// </summary>
        public IList<View> Rows => rows ??= adapter == null ? new List<View>() : Enumerable.Range(0, adapter.Count)
            .Select(i => adapter.GetView(i, null, owner as ViewGroup) ?? new View(owner.Context)).ToList();

        private void Reset() => rows = null;
    }

    public abstract class AdapterView : ViewGroup
    {
        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(int position) { Position = position; }
            public int Position { get; }
        }

        private readonly AdapterRows rows;
        protected AdapterView(Context context) : base(context) { rows = new AdapterRows(this); }
        public event EventHandler<ItemClickEventArgs> ItemClick;
        public BaseAdapter Adapter { get => rows.Adapter; set => rows.Adapter = value; }
        public override IList<View> Rows => rows.Rows;
        public override void ClickRow(int position) => ItemClick?.Invoke(this, new ItemClickEventArgs(position));
    }

    public class ListView : AdapterView { public ListView(Context context) : base(context) { } }

    /// <summary>Its drop-down items are its rows; text set on it runs the adapter's filter.</summary>
    public class AutoCompleteTextView : EditText
    {
        private readonly AdapterRows rows;
        public AutoCompleteTextView(Context context) : base(context) { rows = new AdapterRows(this); }
        public event EventHandler<AdapterView.ItemClickEventArgs> ItemClick;
        public BaseAdapter Adapter { get => rows.Adapter; set => rows.Adapter = value; }
        public override IList<View> Rows => rows.Rows;
        public void SetDropDownBackgroundDrawable(Drawable d) { }

        public override string Text
        {
            get => base.Text;
            set { base.Text = value; (Adapter as IFilterable)?.Filter.InvokeFilter(new Java.Lang.String(base.Text)); }
        }

        public override void ClickRow(int position) => ItemClick?.Invoke(this, new AdapterView.ItemClickEventArgs(position));
    }

    public class Toast : Java.Lang.Object
    {
        private Toast(string text) { Text = text; }
        public string Text { get; }
        /// <summary>
        /// The context and duration are ignored; only the text is kept.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
        public void Show() => AndroidHost.ShowToast(this);
        public void Cancel() => AndroidHost.CancelToast(this);
    }
}

namespace Android.Webkit
{
    public class WebViewClient : Java.Lang.Object { }

    /// <summary>Loads nothing; keeps the address it was asked to show.</summary>
    public class WebView : View
    {
        public WebView(Context context) : base(context) { }
        public string Url { get; private set; }
        public void LoadUrl(string url) { Url = url; Android.Util.Log.Info("WebView", "load " + url); }
        public void SetWebViewClient(WebViewClient client) { }
    }
}
