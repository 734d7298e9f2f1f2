/*
 * Lists sets from the server in pages and lets the user search and open them. ViewAppeared loads
 * the first page only while Sets is null, so returning to the view keeps the loaded list.
 * LoadMoreSets fetches the page at index, advances index on success and stops once a page has
 * fewer than 20 sets. SearchItems replaces Sets with server search results. IsSearchActive blocks
 * paging while it is true, and RefreshCommand clears it and reloads from page 0. Opening a set
 * fetches its words first and passes them to LearnTypeViewModel as JSON.
 */
using System;
using System.Collections.Generic;
using Melrivik.Core.Services.Interfaces;
using MvvmCross.Navigation;
using Microsoft.Extensions.Logging;
using MvvmCross.ViewModels;
using Melrivik.Data.Models.ViewModels;
using MvvmCross.Commands;
using System.Linq;
using System.Threading.Tasks;
using Melrivik.Data.Models.Http;
using Melrivik.Data.Models;
using static Melrivik.Data.Models.Enums;
using Newtonsoft.Json;

namespace Melrivik.Core.ViewModels
{
    public class UserSetsViewModel : BaseViewModel
    {
        private readonly IApplicationService _applicationService;

        /// <summary>
        /// Only RefreshCommand writes this in the code here, resetting it to false.
        /// </summary>
        public bool IsSearchActive { get; set; }

        /// <summary>
        /// SearchItems fills this with a copy of the list shown before the search results replace
        /// it.
        /// </summary>
        public List<UserSetModel> CurrentUserSets { get; set; }

        public EventHandler CloseSearchViewEvent { get; set; }

        public UserSetsViewModel(ILoggerFactory logProvider, IMvxNavigationService navigationService, IApplicationService applicationService) : base(logProvider, navigationService)
        {
            _applicationService = applicationService;
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            if (Sets != null)
                return;

            dispatcher.ExecuteOnMainThreadAsync(async () =>
            {
                loaderService.ShowLoader("Pobieranie danych...");
                // The post-increment requests page 0 and leaves index at 1, so the next
                // LoadMoreSets asks for page 1.
                var wordsSetModel =  await _applicationService.GetUserSets(index++);
                // If the request fails, Sets becomes an empty collection rather than null, and the
                // empty-list message is shown.
                Sets = new MvxObservableCollection<UserSetModel>(wordsSetModel.Result == Result.Success ? wordsSetModel.Value.Select(x => new UserSetModel(x)).ToList() : new List<UserSetModel>());
                loaderService.HideLoader();
                IsNoAddedItemsVisible = !Sets.Any();
            });
        }

        int index = 0;

        /// <summary>
        /// Set when a page returns fewer than 20 sets. For example, a page of 12 stops further
        /// loading until RefreshCommand clears the flag.
        /// </summary>
        bool noMoreSets;

        public async Task LoadMoreSets()
        {
            if(noMoreSets || IsSearchActive)
                return;

            await ProcessIsBusy(async () =>
            {
                loaderService.ShowLoader("Pobieranie danych...");
                var wordsSetModel =  await _applicationService.GetUserSets(index);

                if (wordsSetModel.Result == Result.Success)
                {
                    index++;
                    noMoreSets = wordsSetModel.Value.Count < 20;
                    // New pages are appended to the existing collection rather than replacing it,
                    // so the list grows as the user scrolls.
                    Sets.AddRange(wordsSetModel.Value.Select(x => new UserSetModel(x)));
                }


                IsNoAddedItemsVisible = !Sets.Any();
                loaderService.HideLoader();
            });
        }

        public async Task SearchItems(string value)
        {
            // The length is checked after trimming, so "ab " counts as 2 characters and only shows
            // a toast.
            if (value.Trim().Length < 3)
            {
                ShowToast("Wprowadź przynajmniej 3 znaki.");
                return;
            }

            loaderService.ShowLoader("Wyszukiwanie zestawów...");

            CurrentUserSets = Sets.ToList();
            var result = await _applicationService.FindUserSets(value);

            // If the search fails, Sets and HeaderText keep their earlier values.
            if (result.Result == Result.Success)
            {
                HeaderText = "Wyniki wyszukiwania";
                Sets = new MvxObservableCollection<UserSetModel>(result.Value.Select(x => new UserSetModel(x)));
                IsNoAddedItemsVisible = !Sets.Any();
            }

            loaderService.HideLoader();
        }

        public IMvxAsyncCommand<UserSetModel> SelectSetCommand
        {
            get
            {
                return _selectSetCommand ?? (_selectSetCommand =
                            new MvxAsyncCommand<UserSetModel>(async (set) =>
                            {
                                await ProcessIsBusy(async () =>
                                {
                                    loaderService.ShowLoader("Wczytywanie zestawu...");
                                    var setModel = await _applicationService.GetUserSet(set.Id);
                                    if(setModel.Result == Result.Success)
                                    {
                                        // Unlike the message from SetsViewModel, this one carries
                                        // Guid.Empty as CategoryId and adds the Words fetched for
                                        // the set.
                                        var message = new { SetId = set.Id, CategoryId = Guid.Empty, SetName = set.Name, setModel.Value.Words };
                                        await NavigationService.Navigate<LearnTypeViewModel, string>(JsonConvert.SerializeObject(message));
                                    }
                                    else
                                    {
                                        ShowDefaultServerResponseMessage(setModel.Result);
                                    }
                                  
                                    loaderService.HideLoader();
                                });
                            }));
            }
        }

        public IMvxAsyncCommand RefreshCommand
        {
            get
            {
                return _refreshCommand ?? (_refreshCommand =
                            new MvxAsyncCommand(async () =>
                            {
                                // Paging state is reset before LoadMoreSets runs, because
                                // LoadMoreSets returns at once while noMoreSets or IsSearchActive
                                // is true.
                                IsSearchActive = false;
                                index = 0;
                                noMoreSets = false;
                                CloseSearchViewEvent?.Invoke(this, EventArgs.Empty);
                                // The current collection is cleared in place, so LoadMoreSets
                                // appends page 0 to the same instance.
                                Sets.Clear();
                                HeaderText = "Ostatnio dodane zestawy";
                                IsRefreshing = true;
                                await LoadMoreSets();
                                IsRefreshing = false;
                            }));
            }
        }

        private IMvxAsyncCommand<UserSetModel> _selectSetCommand;

        private IMvxAsyncCommand _refreshCommand;

        public MvxObservableCollection<UserSetModel> Sets
        {
            get { return _sets; }
            set
            {
                SetProperty(ref _sets, value);
            }
        }
        private MvxObservableCollection<UserSetModel> _sets;

        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                SetProperty(ref _isRefreshing, value);
            }
        }
        private bool _isRefreshing;

        public string HeaderText
        {
            get
            {
                // A null or empty header falls back to the recent-sets heading. The getter stores
                // that heading without raising a change notification.
                if(string.IsNullOrEmpty(_headerText))
                {
                    _headerText = "Ostatnio dodane zestawy";
                }

                return _headerText;
            }
            set
            {
                SetProperty(ref _headerText, value);
            }
        }
        private string _headerText;
    }
}
