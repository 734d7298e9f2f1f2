/*
 * Binds a list of view models to RecyclerView rows whose layout, click handler and context-menu
 * resource are chosen per adapter instance. OnBindViewHolder picks which fields to fill by both
 * the item's runtime type and the adapter type given at construction; any other pairing leaves the
 * row's views as they were. Each holder binds its views by attribute, forwards taps with its
 * current position, and when a context menu opens it inflates the menu and reports its position
 * through the setter, so the caller's menu handler can tell which row was pressed. Update swaps
 * the list and redraws every row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Melrivik.Core;
using static Melrivik.Data.Models.Enums;
using Melrivik.Data.Models.ViewModels;
using CheeseBind;
using Xamarin.Essentials;
using Console = System.Console;
using Switch = Android.Widget.Switch;

namespace Melrivik.Droid.Adapters
{
    public class ContextMenuRecyclerViewAdapter<T> : RecyclerView.Adapter
    {
        /// <summary>
        /// Decides which field mapping applies; an item type matched with a different adapter type
        /// is not bound.
        /// </summary>
        private readonly AndroidAdapterType _adapterType;
        private readonly int _layoutId;
        /// <summary>
        /// May be null, in which case no click handler is attached to any row.
        /// </summary>
        private readonly EventHandler<PositionEventArgs> _itemClickEventHandler;
        /// <summary>
        /// Called with the row position each time that row's context menu is created.
        /// </summary>
        private readonly Action<int> _contextPositionSetter;
        private readonly int _menuId;
        /// <summary>
        /// Assigning Items directly does not redraw the list; Update assigns and notifies.
        /// </summary>
        public List<T> Items { get; set; }
        private readonly Converters.StringToIntValueConverter _stringToIntConverter = new Converters.StringToIntValueConverter();

        public ContextMenuRecyclerViewAdapter(AndroidAdapterType adapterType, List<T> items, int layoutId, EventHandler<PositionEventArgs> itemClickEventHandler, Action<int> contextPositionSetter, int menuId)
        {
            _adapterType = adapterType;
            _layoutId = layoutId;
            _itemClickEventHandler = itemClickEventHandler;
            _contextPositionSetter = contextPositionSetter;
            _menuId = menuId;
            Items = items;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // attachToRoot is false because the RecyclerView attaches the row itself.
            return new ContextMenuViewHolder(LayoutInflater.From(parent.Context).Inflate(_layoutId, parent, false), _itemClickEventHandler, _contextPositionSetter, _menuId);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // Holders always come from OnCreateViewHolder, so this cast yields a
            // ContextMenuViewHolder.
            var viewHolder = holder as ContextMenuViewHolder;

            // Pattern match on the runtime type; a null element matches no case and leaves the row
            // unbound.
            switch (Items[position])
            {
                case CategoryModel item:
                    switch (_adapterType)
                    {
                        case AndroidAdapterType.FavoriteCategories:
                            // The Icon string goes through the converter with the invariant
                            // culture, and the result, cast to int, is used as an image resource
                            // id.
                            viewHolder.iconImageView.SetImageResource((int)_stringToIntConverter.Convert(item.Icon, null, null, System.Globalization.CultureInfo.InvariantCulture));
                            viewHolder.nameTextView.Text = item.Name;
                            break;
                    }
                    break;

                case SetModel item:
                    switch (_adapterType)
                    {
                        case AndroidAdapterType.FavoriteSets:

                            viewHolder.nameTextView.Text = item.Name;
                            viewHolder.wordsCountTextView.Text = item.WordsCountText;
                            break;
                    }
                    break;

                case UserSetModel item:
                    switch (_adapterType)
                    {
                        case AndroidAdapterType.ManageSets:

                            viewHolder.nameTextView.Text = item.Name;
                            // For user sets the description text is shown in the words-count view.
                            viewHolder.wordsCountTextView.Text = item.SetDescription;
                            break;
                    }
                    break;

                case ManageSetItemModel item:
                    switch (_adapterType)
                    {
                        case AndroidAdapterType.ManageFolderSets:

                            viewHolder.nameTextView.Text = item.Name;
                            if (item.IsFolder)
                            {
                                viewHolder.wordsCountTextView.Text = item.FolderDescription;
                                // A folder with at least one set gets the filled folder icon; an
                                // empty one gets the empty folder icon.
                                viewHolder.iconImageView.SetImageResource(item.FolderSets.Any() ? Resource.Drawable.ic_filled_folder_white : Resource.Drawable.ic_empty_folder_white);
                            }
                            else
                            {
                                viewHolder.wordsCountTextView.Text = item.SetDescription;
                                viewHolder.iconImageView.SetImageResource(Resource.Drawable.ic_set_white);
                            }
                            break;
                    }
                    break;

                case FriendModel item:
                    switch (_adapterType)
                    {
                        case AndroidAdapterType.Friends:

                            viewHolder.nameTextView.Text = item.Name;
                            viewHolder.dateTextView.Text = item.Date;
                            
                            // Stored image bytes are decoded into a bitmap; without them the
                            // default avatar drawable is shown.
                            if (item.User.Image != null)
                            {
                                var image = BitmapFactory.DecodeByteArray(item.User.Image, 0, item.User.Image.Length);
                                viewHolder.avatarImageView.SetImageBitmap(image);
                            }
                            else
                            {
                                viewHolder.avatarImageView.SetImageResource(Resource.Drawable.ic_My_Melrivik_Avatars_48px_artboard_02_1024x1024);
                            }
                            break;
                    }
                    break;

                case WordModel item:
                    switch (_adapterType)
                    {
                        case AndroidAdapterType.ManageWords:
                            // Word rows fill the two value views and leave name and icon
                            // untouched.
                            viewHolder.englishValueTextView.Text = item.EnglishValue;
                            viewHolder.polishValueTextView.Text = item.PolishValue;
                            break;
                    }
                    break;
            }
        }

        public void Update(List<T> items)
        {
            Items = items;
            // A full data-set change rebinds every visible row.
            NotifyDataSetChanged();
        }

        public override int ItemCount
        {
            get
            {
                // Counts the current list.
                return Items.Count;
            }
        }

        private class ContextMenuViewHolder : RecyclerView.ViewHolder, View.IOnCreateContextMenuListener
        {
            private readonly Action<int> _contextPositionSetter;
            private readonly int _menuId;
            /// <summary>
            /// These fields are filled by Cheeseknife.Bind in the constructor; each row layout uses
            /// only some of them, depending on the adapter type.
            /// </summary>
            [BindView(Resource.Id.iconImageView)] public ImageView iconImageView;
            [BindView(Resource.Id.avatarImageView)] public ImageView avatarImageView;
            [BindView(Resource.Id.nameTextView)] public TextView nameTextView;
            [BindView(Resource.Id.dateTextView)] public TextView dateTextView;
            [BindView(Resource.Id.wordsCountTextView)] public TextView wordsCountTextView;
            [BindView(Resource.Id.englishValueTextView)] public TextView englishValueTextView;
            [BindView(Resource.Id.polishValueTextView)] public TextView polishValueTextView;

            public ContextMenuViewHolder(View itemView, EventHandler<PositionEventArgs> itemClickEventHandler, Action<int> contextPositionSetter, int menuId) : base(itemView)
            {
                _contextPositionSetter = contextPositionSetter;
                _menuId = menuId;
                // Binding must happen here, before OnBindViewHolder reads the view fields.
                Cheeseknife.Bind(this, itemView);

                itemView.SetOnCreateContextMenuListener(this);
                // A click handler is added only when the handler is non-null and the row view has
                // no click listener yet.
                if (!itemView.HasOnClickListeners && itemClickEventHandler != null)
                {
                    // AdapterPosition is read when the tap happens, so it reflects the row's
                    // position at that moment; the holder is passed as sender.
                    itemView.Click += (s, e) => { itemClickEventHandler?.Invoke(this, new PositionEventArgs(AdapterPosition)); };
                }
            }

            public void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
            {
                MenuInflater inflater = new MenuInflater(v.Context);
                inflater.Inflate(_menuId, menu);
                // The position is reported after the menu is inflated, before any menu item can be
                // chosen.
                _contextPositionSetter?.Invoke(AdapterPosition);
            }
        }
    }
}
