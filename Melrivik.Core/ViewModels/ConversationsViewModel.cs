/*
 * Shows the signed-in user's conversations, newest first, and lets them open one or start a new
 * one by username. The list comes from Prepare, from the shared static cache on MainViewModel,
 * from a fresh server fetch, or from messenger notifications. Every path rebuilds Conversations as
 * a new sorted collection and recomputes IsNoAddedItemsVisible. The messenger subscription made in
 * ViewCreated is held strongly and is released only in ViewDestroy.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Melrivik.Core.Services.Interfaces;
using Melrivik.Data.Models;
using static Melrivik.Data.Models.Enums;
using Melrivik.Data.Models.Http;
using Melrivik.Data.Models.ViewModels;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

namespace Melrivik.Core.ViewModels
{
    public class ConversationsViewModel : BaseViewModel, IMvxViewModel<System.Collections.Generic.List<ConversationModel>>
    {
        private readonly IApplicationService _applicationService;
        private readonly IMessagesService _messagesService;

        /// <summary>
        /// Token for the strong subscription. Disposing or unsubscribing it is what lets the
        /// handler and this view model be released.
        /// </summary>
        MvxSubscriptionToken addConversationToken;

        public ConversationsViewModel(ILoggerFactory logProvider, IMvxNavigationService navigationService, 
                                        IApplicationService applicationService, IMessagesService messagesService) 
                                        : base(logProvider, navigationService)
        {
            _applicationService = applicationService;
            _messagesService = messagesService;
        }

        public void Prepare(System.Collections.Generic.List<ConversationModel> conversations)
        {
            // Sorts descending, so the most recent LastMessageDate comes first. A null list would
            // throw here.
            Conversations = new MvxObservableCollection<ConversationModel>(conversations.OrderByDescending(x => x.LastMessageDate));
            IsNoAddedItemsVisible = !Conversations.Any();
        }

        public override void ViewCreated()
        {
            base.ViewCreated();

            // Replaces any entry with the same conversation Id, then re-sorts. For example, if
            // entries 5 and 7 exist and a message for 5 arrives, the old 5 is removed, a new model
            // is added, and the new 5 moves first if its date is now the latest.
            addConversationToken = messenger.Subscribe<AddOrUpdateConversationMessage>((message) =>
            {
                var conversations = Conversations.ToList();
                var conversation = conversations.FirstOrDefault(x => x.Conversation.Id == message.Conversation.Id);
                if (conversation != null)
                {
                    conversations.Remove(conversation);
                }
                // The model is rebuilt from the message's conversation with the current user's Id,
                // so per-model state such as IsDisplayed is not carried over from the removed
                // entry.
                conversations.Add(new ConversationModel(message.Conversation, userService.UserId));

                Conversations = new MvxObservableCollection<ConversationModel>(conversations.OrderByDescending(x => x.LastMessageDate));
                IsNoAddedItemsVisible = !Conversations.Any();
            }, MvxReference.Strong);
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            // While MainViewModel is still loading, the shared cache is polled once a second under
            // a loader. When loading ends, the cache is copied into the list.
            if (MainViewModel.isConversationsLoading)
            {
                dispatcher.ExecuteOnMainThreadAsync(async () =>
                {
                    loaderService.ShowLoader("Pobieranie danych...");
                    await Task.Delay(1000);
                    while (MainViewModel.isConversationsLoading)
                    {
                        await Task.Delay(1000);
                    }
                    Conversations = new MvxObservableCollection<ConversationModel>(MainViewModel.conversations.OrderByDescending(x => x.LastMessageDate));
                    IsNoAddedItemsVisible = !Conversations.Any();
                    loaderService.HideLoader();
                }, true);
            }
            else
            {
                // When the shared load did not succeed, it is retried from here. A success marks
                // the cache as loaded, so later appearances skip the fetch.
                if (!MainViewModel.isCorrectLoadConversations)
                {
                    dispatcher.ExecuteOnMainThreadAsync(async () =>
                    {
                        loaderService.ShowLoader("Pobieranie danych...");
                        await Task.Delay(1000);
                        var response = await _messagesService.GetConversations();

                        if (response.Result == Result.Success)
                        {
                            MainViewModel.isCorrectLoadConversations = true;
                            // The cache is cleared before the refill, so repeated successes do not
                            // duplicate entries.
                            MainViewModel.conversations.Clear();
                            MainViewModel.conversations.AddRange(response.Value.Select(x => new ConversationModel(x, userService.UserId)));
                            Conversations = new MvxObservableCollection<ConversationModel>(MainViewModel.conversations.OrderByDescending(x => x.LastMessageDate));
                            IsNoAddedItemsVisible = !Conversations.Any();
                        }
                        else
                        {
                            // On failure the flag stays false, so the next ViewAppeared fetches
                            // again.
                            ShowDefaultServerResponseMessage(response.Result);
                        }
                        loaderService.HideLoader();
                    }, true);
                }
            }
        }

        /// <summary>
        /// Rebuilds the list from a fresh server call into a local list, leaving
        /// MainViewModel.conversations untouched. On failure the current list is kept and no
        /// message is shown.
        /// </summary>
        public async Task RefreshConversations()
        {
            var response = await _messagesService.GetConversations();

            if (response.Result == Result.Success)
            {
                var conversations = response.Value.Select(x => new ConversationModel(x, userService.UserId)).ToList();
                Conversations = new MvxObservableCollection<ConversationModel>(conversations.OrderByDescending(x => x.LastMessageDate));
                IsNoAddedItemsVisible = !Conversations.Any();
            }
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            // Needed because the subscription is strong; without it the handler keeps this
            // instance alive and keeps reacting to messages.
            messenger.Unsubscribe<AddOrUpdateConversationMessage>(addConversationToken);
            base.ViewDestroy(viewFinishing);
        }

        public void ShowInfo()
        {
            ShowPopup("Czat", "Do komunikacji z innymi użytkownikami aplikacji staraj się używać języka angielskiego. Będzie to miało duży wpływ na twój proces nauki języka.", "Zamknij", () => { });
        }

        IMvxAsyncCommand _createConversationCommand;
        /// <summary>
        /// Loads all users first, so the name typed into the popup is checked against that snapshot
        /// and not re-fetched on each attempt.
        /// </summary>
        public IMvxAsyncCommand CreateConversationCommand =>
            _createConversationCommand ?? (_createConversationCommand = new MvxAsyncCommand(async () =>
            {
                await ProcessIsBusy(async () =>
                {
                    loaderService.ShowLoader("Pobieranie danych...");

                    var response = await _applicationService.GetAllUsers();

                    // Hidden before the result check, so the loader closes on both the success and
                    // the failure path.
                    loaderService.HideLoader();

                    if (response.Result == Result.Success)
                    {
                        popupService.ShowInputPopup("Utwórz konwersację", "Nazwa użytkownika", "Dalej", async () =>
                        {
                            // This check runs before trimming, so whitespace-only input passes it
                            // and is then looked up as an empty name.
                            if (string.IsNullOrEmpty(popupService.InputText))
                            {
                                ShowToast("Nazwa nie może być pusta.");
                                return;
                            }

                            // Case-insensitive match on the trimmed input. For example, "  User1 "
                            // becomes "user1" and matches a stored "USER1". Stored names are
                            // lower-cased but not trimmed.
                            var user = response.Value.FirstOrDefault(x => x.Username.ToLower() == popupService.InputText.ToLower().Trim());

                            if (user == null)
                            {
                                ShowToast("Nie znaleziono użytkownika.");
                                return;
                            }

                            // Starting a conversation with oneself is refused.
                            if (user.Id != userService.UserId)
                            {
                                await SendMessage(user);
                            }
                            else
                            {
                                ShowToast("Nie można utworzyć konwersacji.");
                            }

                        }, "");
                    }
                    else
                    {
                        ShowDefaultServerResponseMessage(response.Result);
                    }

                });
            }));

        IMvxAsyncCommand<ConversationModel> _selectConversationCommand;
        public IMvxAsyncCommand<ConversationModel> SelectConversationCommand =>
            _selectConversationCommand ?? (_selectConversationCommand = new MvxAsyncCommand<ConversationModel>(async (item) =>
            {
                await ProcessIsBusy(async () =>
                {
                    // After the navigation call completes, the item is marked as displayed and the
                    // change is raised, so the row's bound view refreshes.
                    await NavigationService.Navigate<ConversationViewModel, Melrivik.Data.Models.DTO.ConversationDTO>(item.Conversation);
                    item.IsDisplayed = true;
                    await item.RaisePropertyChanged(nameof(item.IsDisplayed)); 
                });
            }));

        MvxObservableCollection<ConversationModel> _conversations;
        public MvxObservableCollection<ConversationModel> Conversations
        {
            get { return _conversations; }
            // Setters replace the whole collection, so bindings get one property change instead of
            // per-item collection events.
            set { SetProperty(ref _conversations, value); }
        }
    }
}
