/*
 * Supplies an AutoCompleteTextView with a fixed array of items and a filter that never narrows
 * them, so every suggestion stays visible whatever is typed. Only FolderModel elements get a row:
 * GetView inflates a fresh layout for each call, hides the icon when the folder's Id is an empty
 * Guid, and shows the folder's name. The nested filter returns the whole array as its result and
 * then asks the adapter to redraw.
 */
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Melrivik.Data.Models.ViewModels;
using static Melrivik.Droid.Common.AndroidHelper;
using Java.Lang;

namespace Melrivik.Droid.Adapters
{
    public class AutoCompleteTextViewAdapter<T> : BaseAdapter, IFilterable
    {
        public readonly T[] _items;

        private readonly LayoutInflater inflater;

        public readonly Converters.StringToIntValueConverter _stringToIntValueConverter = new Converters.StringToIntValueConverter();

        public AutoCompleteTextViewAdapter(Context context, T[] items)
        {
            _items = items;
            inflater = LayoutInflater.From(context);
            // The filter is created once here and holds this adapter, so it always reads the same
            // _items array the adapter shows.
            Filter = new NoFilter(this);
        }

        public override int Count
        {
            get
            {
                return _items.Length;
            }
        }

        public Filter Filter { get; }

        public override Java.Lang.Object GetItem(int position)
        {
            // Each element is wrapped in a JavaObject<T> so it can be returned as a Java object.
            return new JavaObject<T>(_items[position]);
        }

        public override long GetItemId(int position)
        {
            // Every row reports id 0, so ids do not tell items apart.
            return 0;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // An element that is not a FolderModel, or is null, fails the cast and gets a null
            // view.
            var item = _items[position] as FolderModel;

            if (item == null)
            {
                return null;
            }


            // convertView is ignored, so a new row is inflated on every call rather than reused.
            var view = inflater.Inflate(Resource.Layout.auto_complete_text_view_item, null);
            if (item.Id == System.Guid.Empty)
            {
                var imgClassPresenter = view.FindViewById<ImageView>(Resource.Id.imgClassPresenter);
                imgClassPresenter.Visibility = ViewStates.Gone;
            }

            var txtViewLanguageName = view.FindViewById<TextView>(Resource.Id.txtViewLanguageName);
            txtViewLanguageName.Text = item.Name;
            return view;
        }

        private class NoFilter : Android.Widget.Filter
        {
            private readonly AutoCompleteTextViewAdapter<T> _customAdapter;

            public NoFilter(AutoCompleteTextViewAdapter<T> customAdapter)
            {
                _customAdapter = customAdapter;
            }

            protected override FilterResults PerformFiltering(ICharSequence constraint)
            {
                // The typed constraint is ignored: the result is always the full array, with its
                // length as Count, e.g. 5 items give Count 5.
                return new FilterResults
                {
                    Values = new JavaObject<T[]>(_customAdapter._items),
                    Count = _customAdapter._items.Length
                };
            }

            protected override void PublishResults(ICharSequence constraint, FilterResults results)
            {
                // The results are not read; the adapter simply redraws from its own unchanged
                // array.
                _customAdapter.NotifyDataSetChanged();
            }
        }
    }

}
