/*
 * Edits one word set: a word list with a per-row context menu, a folder picker and two word
 * fields, all driven by view model events. RefreshAdapterEvent builds the folder and word adapters
 * on its first run and afterwards only pushes a fresh word list. UpdateCursorPositionEvent focuses
 * the fields and opens the keyboard, and HideKeyboardEvent closes it. The row adapter reports the
 * long-pressed position into _contextMenuItemPosition, which OnContextItemSelected then reads.
 * Back first closes the word editor, then asks before discarding unsaved changes.
 */
using System;
using System.Linq;
using AndroidX.RecyclerView.Widget;
using CheeseBind;
using Android.App;
using Android;
using Android.Content.PM;
using Android.OS;
using Android.Util;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using AndroidX.AppCompat.Widget;
using Google.Android.Material.TextField;
using AndroidX.Core.Content;
using Android.Widget;
using Melrivik.Core;
using Melrivik.Core.ViewModels;
using static Melrivik.Data.Models.Enums;
using Melrivik.Data.Models.ViewModels;
using Melrivik.Droid.Listeners;
using Melrivik.Droid.Adapters;
using System.Timers;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Melrivik.Droid.Views
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class ManageSetActivity : BaseActivity<ManageSetViewModel>
    {
        /// <summary>
        /// Handed to the word adapter when it is built; a delegate value cannot change, so handlers
        /// added after that would not reach the adapter, and OnCreate attaches its handler before
        /// any refresh.
        /// </summary>
        public EventHandler<PositionEventArgs> ItemClickEvent { get; set; }

        /// <summary>
        /// Row index of the last context-menu request, written by the adapter callback and read by
        /// OnContextItemSelected.
        /// </summary>
        private int _contextMenuItemPosition;

        private ContextMenuRecyclerViewAdapter<WordModel> adapter;
        private AutoCompleteTextViewAdapter<FolderModel> autoCompleteAdapter;

        [BindView(Resource.Id.toolbar)]
        private Toolbar toolbar;
        [BindView(Resource.Id.recyclerView)]
        private RecyclerView recyclerView;
        [BindView(Resource.Id.polishWordEditText)]
        private TextInputEditText polishWordEditText;
        [BindView(Resource.Id.englishWordEditText)]
        private TextInputEditText englishWordEditText;
        [BindView(Resource.Id.autoCompleteTextView)]
        private AutoCompleteTextView autoCompleteTextView;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.manage_set_view);
            SetToolbar(toolbar);
            OptimizeRecyclerView(recyclerView);

            ViewModel.RefreshAdapterEvent += RefreshAdapterEvent_Handler;
            ViewModel.HideKeyboardEvent += HideKeyboardEvent_Handler;
            ViewModel.UpdateCursorPositionEvent += UpdateCursorPositionEvent_Handler;

            ItemClickEvent += ItemClickEvent_Handler;
            autoCompleteTextView.ItemClick += AutoCompleteTextView_ItemClick;
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // The delete action exists only when an existing set is being edited.
            if (ViewModel.IsEdit)
            {
                MenuInflater.Inflate(Resource.Menu.toolbar_menu_with_delete, menu);
            }

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnPrepareOptionsMenu(IMenu menu)
        {
            base.OnPrepareOptionsMenu(menu);

            UpdateMenuItemColor(menu.FindItem(Resource.Id.action_delete), Color.White);

            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.action_delete:
                    ViewModel.DeleteSet();
                    break;
            }

            return base.OnOptionsItemSelected(item);
        }

        protected override void OnDestroy()
        {
            ItemClickEvent -= ItemClickEvent_Handler;

            ViewModel.RefreshAdapterEvent -= RefreshAdapterEvent_Handler;
            ViewModel.HideKeyboardEvent -= HideKeyboardEvent_Handler;
            ViewModel.UpdateCursorPositionEvent -= UpdateCursorPositionEvent_Handler;

            autoCompleteTextView.ItemClick -= AutoCompleteTextView_ItemClick;

            base.OnDestroy();
        }

        public override void OnBackPressed()
        {
            // Back is handled in order: an open word editor is closed first, then unsaved changes
            // bring up a confirmation, and otherwise the screen closes.
            if (ViewModel.IsWordViewVisible)
            {
                ViewModel.IsWordViewVisible = false;
                return;
            }
            if (ViewModel.HasChanges)
            {
                // Confirming runs the normal Back and leaves the screen; cancelling does nothing,
                // so the screen stays.
                ViewModel.ShowPopup("Informacja", "Czy chcesz wyjść bez zapisywania zmian?", "Potwierdź", () => base.OnBackPressed(), "Anuluj", () => { return; });
                return;
            }

            base.OnBackPressed();
        }

        public override bool OnContextItemSelected(IMenuItem item)
        {
            // The word is looked up by the position stored when the context menu opened, since the
            // menu item itself carries no row.
            var selectedItem = adapter.Items[_contextMenuItemPosition];

            if (selectedItem != null)
            {
                switch (item.ItemId)
                {
                    case Resource.Id.action_delete:
                        // Delete takes the word's Id, while Edit takes the whole model.
                        ViewModel.Delete(selectedItem.Id);
                        break;

                    case Resource.Id.action_edit:
                        ViewModel.Edit(selectedItem);
                        break;
                }
            }

            return base.OnContextItemSelected(item);
        }

        private void RefreshAdapterEvent_Handler(object sender, EventArgs e)
        {
            RunOnUiThread(() =>
            {
                // The folder adapter is built once, from an array copy of Folders taken at the
                // first refresh, and the field starts with the selected folder's name.
                if (autoCompleteAdapter == null)
                {
                    autoCompleteAdapter = new AutoCompleteTextViewAdapter<FolderModel>(this, ViewModel.Folders.ToArray());
                    autoCompleteTextView.Adapter = autoCompleteAdapter;
                    autoCompleteTextView.Text = ViewModel.SelectedFolder.Name;
                    // The dropdown background follows night mode: blackBackground when it is on,
                    // white otherwise.
                    autoCompleteTextView.SetDropDownBackgroundDrawable(new ColorDrawable(SettingsService.IsNightMode ? new Android.Graphics.Color(ContextCompat.GetColor(this, Resource.Color.blackBackground)) : new Android.Graphics.Color(ContextCompat.GetColor(this, Resource.Color.white))));
                }

                // The first refresh sets up the layout manager, the adapter and the context menu
                // registration; later refreshes only hand the adapter a new copy of Words.
                if (adapter == null)
                {
                    recyclerView.SetLayoutManager(new LinearLayoutManager(this));
                    adapter = new ContextMenuRecyclerViewAdapter<WordModel>(AndroidAdapterType.ManageWords, ViewModel.Words.ToList(), Resource.Layout.manage_set_row, ItemClickEvent, (pos) => { _contextMenuItemPosition = pos; }, Resource.Menu.manage_set_list_context_menu);
                    recyclerView.SetAdapter(adapter);
                    RegisterForContextMenu(recyclerView);
                }
                else
                {
                    adapter.Update(ViewModel.Words.ToList());
                }
            });
        }

        private void HideKeyboardEvent_Handler(object sender, EventArgs e)
        {
            HideSoftKeyboard();
        }

        private void AutoCompleteTextView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // The clicked position indexes ViewModel.Folders directly, and the chosen folder's
            // name is written back into the field.
            ViewModel.SelectedFolder = ViewModel.Folders[e.Position];
            autoCompleteTextView.Text = ViewModel.SelectedFolder.Name;
        }

        private void ItemClickEvent_Handler(object sender, PositionEventArgs e)
        {
            var word = adapter.Items[e.Position];

            if (word != null)
            {
                ViewModel.Edit(word);
            }
        }

        private void UpdateCursorPositionEvent_Handler(object sender, EventArgs e)
        {
            RunOnUiThread(() =>
            {
                // The cursor goes to the end of both fields only when both hold text, so "dom" and
                // "house" give positions 3 and 5; otherwise neither cursor is moved.
                if (!string.IsNullOrEmpty(ViewModel.PolishValue) && !string.IsNullOrEmpty(ViewModel.EnglishValue))
                {
                    polishWordEditText.SetSelection(ViewModel.PolishValue.Length);
                    englishWordEditText.SetSelection(ViewModel.EnglishValue.Length);
                }

                // The Polish field gets focus and the keyboard in every case, even when the
                // cursors were not moved.
                polishWordEditText.RequestFocus();

                ShowKeyboard(polishWordEditText);
            });
        }
    }
}
