// Stand-in of MvvmCross's bound lists (MvxRecyclerView, MvxListView) and of FFImageLoading's MvxCachedImageView: rows made from the item template, each bound to its item.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace MvvmCross.Platforms.Android.Binding
{
    /// <summary>A bound list's items: follows collection changes and makes rows from the item template.</summary>
    internal sealed class MvxItems
    {
        private readonly Action changed;
        private IEnumerable source;

        public MvxItems(Action changed)
        {
            this.changed = changed;
        }

        public int TemplateId { get; set; }

        public IEnumerable Source
        {
            get => source;
            set
            {
                if (source is INotifyCollectionChanged old)
                    old.CollectionChanged -= OnCollectionChanged;
                source = value;
                if (source is INotifyCollectionChanged now)
                    now.CollectionChanged += OnCollectionChanged;
                changed();
            }
        }

        public int Count => source?.Cast<object>().Count() ?? 0;
        public object this[int position] => source?.Cast<object>().ElementAtOrDefault(position);

        /// <summary>The template id from the element's local:MvxItemTemplate.</summary>
        public void ReadTemplate(View list)
        {
            if (list.XmlAttributes.TryGetValue("local:MvxItemTemplate", out var template))
                TemplateId = AndroidHost.Resources.IdOf(template);
        }

        public View Inflate(Context context, MvxAndroidBindingContext bindingContext)
        {
            var view = LayoutInflater.From(context).Inflate(TemplateId, null);
            bindingContext.BindTree(view);
            return view;
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => changed();
    }
}

namespace MvvmCross.DroidX.RecyclerView
{
    using RecyclerView = AndroidX.RecyclerView.Widget.RecyclerView;

    public class MvxRecyclerView : RecyclerView
    {
        public MvxRecyclerView(Context context) : base(context)
        {
            Adapter = new MvxRecyclerAdapter();
        }

        public new MvxRecyclerAdapter Adapter
        {
            get => GetAdapter() as MvxRecyclerAdapter;
            set => SetAdapter(value);
        }

        public IEnumerable ItemsSource { get => Adapter?.ItemsSource; set => Adapter.ItemsSource = value; }
        public int ItemTemplateId { get => Adapter.ItemTemplateId; set => Adapter.ItemTemplateId = value; }
        public ICommand ItemClick { get => Adapter.ItemClick; set => Adapter.ItemClick = value; }
        public ICommand ItemLongClick { get => Adapter.ItemLongClick; set => Adapter.ItemLongClick = value; }

        protected override void OnFinishInflate() => Adapter.Items.ReadTemplate(this);
    }

    public class MvxRecyclerAdapter : RecyclerView.Adapter
    {
        internal readonly MvxItems Items;

        public MvxRecyclerAdapter()
        {
            // Every collection change, whatever its action, leads to a full NotifyDataSetChanged,
            // whereas MvvmCross's recycler adapter reports added, removed and moved ranges item by
            // item.
            Items = new MvxItems(NotifyDataSetChanged);
        }

        public IEnumerable ItemsSource { get => Items.Source; set => Items.Source = value; }
        public int ItemTemplateId { get => Items.TemplateId; set => Items.TemplateId = value; }
        public ICommand ItemClick { get; set; }
        public ICommand ItemLongClick { get; set; }
        public override int ItemCount => Items.Count;

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var bindingContext = new MvxAndroidBindingContext();
            var holder = new MvxRecyclerViewHolder(Items.Inflate(parent.Context, bindingContext), bindingContext);
            holder.ItemView.Click += (s, e) => MvxViewTargetBinding.Execute(ItemClick, holder.DataContext);
            holder.ItemView.LongClick += (s, e) =>
            {
                e.Handled = ItemLongClick != null;
                MvxViewTargetBinding.Execute(ItemLongClick, holder.DataContext);
            };
            return holder;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position) => ((MvxRecyclerViewHolder)holder).DataContext = Items[position];
    }

    public class MvxRecyclerViewHolder : RecyclerView.ViewHolder, IMvxAndroidBindingContextOwner
    {
        public MvxRecyclerViewHolder(View itemView, MvxAndroidBindingContext bindingContext) : base(itemView)
        {
            BindingContext = bindingContext;
        }

        public MvxAndroidBindingContext BindingContext { get; }
        public object DataContext { get => BindingContext.DataContext; set => BindingContext.DataContext = value; }
    }
}

namespace MvvmCross.Platforms.Android.Binding.Views
{
    /// <summary>A list whose chosen row runs ItemClick with its item and becomes SelectedItem.</summary>
    public class MvxListView : ListView
    {
        private readonly MvxListAdapter adapter;
        private object selectedItem;

        public MvxListView(Context context) : base(context)
        {
            Adapter = adapter = new MvxListAdapter(this);
            base.ItemClick += (s, e) =>
            {
                SelectedItem = adapter.Items[e.Position];
                MvxViewTargetBinding.Execute(ItemClick, SelectedItem);
            };
        }

        public event EventHandler SelectedItemChanged;

        public IEnumerable ItemsSource { get => adapter.Items.Source; set => adapter.Items.Source = value; }
        public int ItemTemplateId { get => adapter.Items.TemplateId; set => adapter.Items.TemplateId = value; }
        public new ICommand ItemClick { get; set; }

        public object SelectedItem
        {
            get => selectedItem;
            set
            {
                if (Equals(selectedItem, value))
                    return;
                selectedItem = value;
                adapter.NotifyDataSetChanged();
                SelectedItemChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        protected override void OnFinishInflate() => adapter.Items.ReadTemplate(this);

        private sealed class MvxListAdapter : BaseAdapter
        {
            private readonly MvxListView list;

            public MvxListAdapter(MvxListView list)
            {
                this.list = list;
                Items = new MvxItems(NotifyDataSetChanged);
            }

            public MvxItems Items { get; }
            public override int Count => Items.Count;
            /// <summary>
            /// GetItem always gives null here, whereas MvvmCross's list adapter hands back the
            /// bound item wrapped in a Java object.
            /// </summary>
            public override Java.Lang.Object GetItem(int position) => null;
            public override long GetItemId(int position) => position;

            /// <summary>
            /// convertView is ignored, so every call inflates and binds a fresh row, whereas
            /// MvvmCross's list adapter reuses a recycled row and only rebinds its data context.
            /// </summary>
            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                var bindingContext = new MvxAndroidBindingContext();
                var view = Items.Inflate(parent.Context, bindingContext);
                bindingContext.DataContext = Items[position];
                view.Selected = Equals(Items[position], list.SelectedItem);
                return view;
            }
        }
    }
}

namespace FFImageLoading.Cross
{
    /// <summary>An image view; images are not loaded (nothing is drawn).</summary>
    public class MvxCachedImageView : ImageView
    {
        public MvxCachedImageView(Context context) : base(context) { }
    }
}
