/*
 * Shows the current user's favorite sets and lets them open a set or remove it from favorites.
 * ViewAppeared loads the sets on a background task and fills Sets. The view redraws the list
 * through RefreshAdapterEvent. Delete and SelectSet act on entries of Sets, so they need
 * ViewAppeared to have filled it first.
 */
using Microsoft.Extensions.Logging;
using MvvmCross.Navigation;
using System.Linq;
using System.Threading.Tasks;
using Melrivik.Core.Services.Interfaces;
using System;
using Melrivik.Data.Models.ViewModels;
using MvvmCross.ViewModels;
using Melrivik.Data.Models.Entities;
using Newtonsoft.Json;

namespace Melrivik.Core.ViewModels
{
    public class FavoritesViewModel : BaseViewModel
    {
        private readonly ICategoryService _categoryService;

        public FavoritesViewModel(ILoggerFactory logProvider, IMvxNavigationService navigationService, ICategoryService categoryService) : base(logProvider, navigationService)
        {
            _categoryService = categoryService;
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            Task.Run(async () =>
            {
                var favoriteSetEntities = await _categoryService.GetFavoriteSets();

                // A set is locked only when it requires a subscription and the VIP expiry is
                // already past. For example, an expiry one day ago locks it, while an expiry
                // tomorrow leaves it open. Sets without the flag are never locked.
                Sets = new MvxObservableCollection<SetModel>(favoriteSetEntities.Select(x => new SetModel(x, x.RequiredSubscription && userService.User.VipExpiredDate < DateTime.UtcNow, "")));

                IsNoAddedItemsVisible = !Sets.Any();

                RefreshAdapterEvent?.Invoke(this, EventArgs.Empty);
            });
        }

        private MvxObservableCollection<SetModel> _sets;
        public MvxObservableCollection<SetModel> Sets
        {
            get => _sets;
            set => SetProperty(ref _sets, value);
        }

        public void Delete(Guid setId, string setName)
        {
            ProcessIsBusy(() =>
            {
                popupService.ShowPopup("Usuń element", $"Czy na pewno usunąć zestaw '{setName}' z ulubionych?", "Potwierdź",
                async () =>
                {
                    // The stored favorite is looked up by ItemId among the user's favorites. If
                    // none matches, no deletion is attempted, but the set is still dropped from
                    // the list below.
                    var favorites = await favoriteRepository.GetAll(userService.UserId);
                    var favoriteEntity = favorites.FirstOrDefault(x => x.ItemId == setId);

                    if (favoriteEntity != null)
                    {
                        var isSuccess = await favoriteRepository.Delete(favoriteEntity.ItemId, userService.UserId);

                        // On a failed delete the method returns here, so the list and the sync
                        // flag stay unchanged.
                        if (!isSuccess)
                        {
                            ShowToast("Błąd");
                            return;
                        }
                        ShowToast("Usunięto");
                    }

                    Sets.Remove(Sets.FirstOrDefault(x => x.Id == setId));

                    RefreshAdapterEvent?.Invoke(null, EventArgs.Empty);
                    IsNoAddedItemsVisible = !Sets.Any();

                    userService.User.NeedSyncFavorites = true;
                    await userService.UpdateUser();
                },
                "Anuluj",
                () => { },
                true);
            }, true);
        }

        public async Task SelectSet(SetModel set)
        {
            await ProcessIsBusy(async () =>
            {
                if (set.IsLocked)
                {
                    ShowToast("Ten zestaw wymaga pakietu VIP.");
                    return;
                }

                // The target view model takes a single string, so the set's id, name and category
                // travel together as one JSON object with the properties SetId, SetName and
                // CategoryId.
                var payload = JsonConvert.SerializeObject(new { SetId = set.Id, SetName = set.Name, CategoryId = set.CategoryId });
                await NavigationService.Navigate<LearnTypeViewModel, string>(payload);
            }, false);
        }
    }
}
