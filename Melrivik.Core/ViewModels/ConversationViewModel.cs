/*
 * Drives one chat screen between the current user and one other user, built from a ConversationDTO
 * handed over by navigation. Prepare stores the conversation and Initialize turns its message DTOs
 * into MessageModel items kept newest first, then loads the block list that gates sending. Sending
 * adds the message at once marked as sending, then posts it on the main thread and marks it sent
 * or failed; a failed message can be retried by selecting it. Older pages are fetched on demand in
 * pages of 20, and the user-profile subscription lives from ViewCreated to ViewDestroy.
 */
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Melrivik.Core.Services.Interfaces;
using Melrivik.Data.Models;
using Melrivik.Data.Models.DTO;
using static Melrivik.Data.Models.Enums;
using Melrivik.Data.Models.Http;
using Melrivik.Data.Models.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
namespace Melrivik.Core.ViewModels
{
    public partial class ConversationViewModel : BaseViewModel, IMvxViewModel<ConversationDTO>
    {
        #region Members
        private readonly IApplicationService _applicationService;
        /// <summary>
        /// Set once a page comes back with fewer than 20 messages, after which LoadMoreMessages
        /// stops requesting.
        /// </summary>
        private bool noMoreMessages;
        /// <summary>
        /// Last page number requested; pre-incremented before each fetch and restored if the fetch
        /// fails.
        /// </summary>
        private int index;
        /// <summary>
        /// Block entries from the account service; read both ways, as who blocked the other user
        /// and who blocked the current user.
        /// </summary>
        private List<BlockedUserDTO> blockedUsers;
        private MvxSubscriptionToken showUserProfileMessageToken;

        public EventHandler ScrollToLastMessageEvent { get; set; }
        public EventHandler RefreshMenuEvent { get; set; }
        public Guid ConversationId { get; set; }
        public UserDTO OtherUser { get; set; }
        public UserDTO CurrentUser { get; set; }
        /// <summary>
        /// The conversation being shown; its Id may be replaced by the id the server returns after
        /// a send.
        /// </summary>
        public ConversationDTO conversation;
        #endregion

        #region Variables
        private IMvxAsyncCommand _sendMessageCommand;
        private string _message;
        private bool _isBlockedUser;
        private IMvxCommand<MessageModel> _selectMessageCommand;
        private MvxObservableCollection<MessageModel> _messages;

        /// <summary>
        /// Retries a failed send: only items whose Icon is "ic_error" react, and every other tap is
        /// ignored.
        /// </summary>
        public IMvxCommand<MessageModel> SelectMessageCommand => _selectMessageCommand ?? (_selectMessageCommand = new MvxCommand<MessageModel>((message) =>
        {
            dispatcher.ExecuteOnMainThreadAsync(async () =>
            {
                try
                {
                    if (message.Icon != "ic_error")
                    {
                        return;
                    }

                    message.Icon = "ic_sending";
                    // Shows the sending state again before the request, so a retry looks like a
                    // fresh send.
                    message.BackgroundColor = Color.FromArgb(41, 121, 255);
                    await message.RaisePropertyChanged(nameof(message.BackgroundColor));
                    await message.RaisePropertyChanged(nameof(message.Icon));

                    var response = await messagesService.SendMessage(message.MessageDTO);
                    if (response.Result != Result.Success)
                    {
                        message.Icon = "ic_error";
                        message.BackgroundColor = Color.Red;
                        await message.RaisePropertyChanged(nameof(message.BackgroundColor));
                    }
                    else
                    {
                        // On success the response message is parsed as the conversation id, which
                        // both ConversationId and conversation.Id take, so a conversation created
                        // by this first send gets its server id; a non-Guid reply throws and is
                        // logged below.
                        ConversationId = conversation.Id = Guid.Parse(response.Message);
                        message.Icon = "ic_sent";
                        // Tells other subscribers the conversation changed so their lists can add
                        // or refresh it.
                        messenger.Publish(new AddOrUpdateConversationMessage(this, conversation));
                    }

                    // Raised in both branches, so the icon always shows the final sent or error
                    // state.
                    await message.RaisePropertyChanged(nameof(message.Icon));
                }
                catch (Exception ex)
                {
                    analyticsService.LogError(ex);
                }
            });
        }));

        /// <summary>
        /// Validates, checks both block directions, then adds the message locally before the server
        /// call, so it appears at once.
        /// </summary>
        public IMvxAsyncCommand SendMessageCommand => _sendMessageCommand ?? (_sendMessageCommand = new MvxAsyncCommand(async () =>
        {
            await ProcessIsBusy(() =>
            {
                try
                {
                    if (string.IsNullOrEmpty(Message))
                    {
                        return;
                    }

                    // An entry whose UserId is the other user and BlockedUserId is the current
                    // user means the other user has blocked this one.
                    if (blockedUsers != null && blockedUsers.Any(x => x.UserId == OtherUser.Id && x.BlockedUserId == userService.UserId))
                    {
                        ShowToast("Zostałeś zablokowany przez tego użytkownika.");
                        Message = string.Empty;
                        HideKeyboardEvent?.Invoke(null, EventArgs.Empty);
                        return;
                    }

                    if (IsBlockedUser)
                    {
                        ShowToast("Nie możesz wysłać wiadomości do zablokowanego użytkownika.");
                        Message = string.Empty;
                        HideKeyboardEvent?.Invoke(null, EventArgs.Empty);
                        return;
                    }

                    // The ConversationId may still be the local id of a new conversation; the
                    // server response supplies the real one.
                    var messageDTO = new MessageDTO
                    {
                        Id = Guid.NewGuid(),
                        Date = DateTime.UtcNow,
                        Message = Message,
                        SenderId = userService.UserId,
                        RecipientId = OtherUser.Id,
                        ConversationId = conversation.Id
                    };

                    var message = new MessageModel(messageDTO, CurrentUser, "ic_sending", DefaultBackgroundColor, DefaultTextColor, false, messenger);
                    // Kept in the DTO's message list too, so the published conversation carries
                    // the new message.
                    conversation.Messages.Add(messageDTO);

                    AddMessage(message);
                    IsNoAddedItemsVisible = false;
                    Message = string.Empty;

                    dispatcher.ExecuteOnMainThreadAsync(async () =>
                    {
                        // Messages is sorted newest first and this message is dated now, so it is
                        // the first item when this runs.
                        var firstMessage = Messages.First();
                        var response = await messagesService.SendMessage(messageDTO);
                        if (response.Result != Result.Success)
                        {
                            firstMessage.Icon = "ic_error";
                            firstMessage.BackgroundColor = Color.Red;
                            await firstMessage.RaisePropertyChanged(nameof(firstMessage.BackgroundColor));
                        }
                        else
                        {
                            ConversationId = conversation.Id = Guid.Parse(response.Message);
                            firstMessage.Icon = "ic_sent";
                            messenger.Publish(new AddOrUpdateConversationMessage(this, conversation));
                        }
                        await firstMessage.RaisePropertyChanged(nameof(firstMessage.Icon));
                    });
                }
                catch (Exception ex)
                {
                    analyticsService.LogError(ex);
                }
            }, false);
        }));

        public MvxObservableCollection<MessageModel> Messages
        {
            get => _messages;
            set => SetProperty(ref _messages, value);
        }

        public string Message
        {
            get => _message;
            set => SetProperty(ref _message, value);
        }

        public bool IsBlockedUser
        {
            get => _isBlockedUser;
            set => SetProperty(ref _isBlockedUser, value);
        }

        private Color _defaultBackgroundColor;

        /// <summary>
        /// Computed on first read from the night-mode setting and cached; a default (empty) Color
        /// means not yet computed, so the colour stays fixed for this view model's lifetime.
        /// </summary>
        public Color DefaultBackgroundColor => _defaultBackgroundColor == default
            ? _defaultBackgroundColor = SettingsService.IsNightMode ? Color.FromArgb(30, 37, 43) : Color.White
            : _defaultBackgroundColor;

        private Color _defaultTextColor;

        public Color DefaultTextColor => _defaultTextColor == default
            ? _defaultTextColor = SettingsService.IsNightMode ? Color.White : Color.FromArgb(58, 62, 65)
            : _defaultTextColor;
        #endregion

        #region Constructors
        public ConversationViewModel(ILoggerFactory logProvider, IMvxNavigationService navigationService, IApplicationService applicationService)
            : base(logProvider, navigationService)
        {
            _applicationService = applicationService;
        }
        #endregion

        #region INavigation
        /// <summary>
        /// Runs before Initialize; a conversation with only one participant gets the current user
        /// added, so Initialize can find both CurrentUser and OtherUser.
        /// </summary>
        public void Prepare(ConversationDTO parameter)
        {
            conversation = parameter;
            if (conversation.Users.Count == 1)
            {
                conversation.Users.Add(new ConversationUserDTO
                {
                    Id = Guid.NewGuid(),
                    ConversationId = conversation.Id,
                    UserId = userService.UserId,
                    User = Mapper.MapUser(userService.User)
                });
            }
            ConversationId = conversation.Id;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // Relies on the conversation holding a user other than the current one and an entry
            // for the current user; the two lookups match on User.Id and UserId respectively.
            OtherUser = conversation.Users.FirstOrDefault(x => x.User.Id != userService.UserId).User;
            CurrentUser = conversation.Users.FirstOrDefault(x => x.UserId == userService.UserId).User;
            if (conversation.Messages != null && conversation.Messages.Any())
            {
                SetMessages(conversation.Messages);
            }
            else
            {
                // A conversation without a message list gets an empty one for the messages sent here.
                conversation.Messages ??= new List<MessageDTO>();
                Messages = new MvxObservableCollection<MessageModel>();
            }
            // Shows the empty-state placeholder only when no messages were loaded.
            IsNoAddedItemsVisible = !Messages.Any();

            // Block state is loaded last, after OtherUser is known, since the block checks compare
            // against its Id.
            await SetBlockedUsers();
        }

        public override void ViewCreated()
        {
            base.ViewCreated();
            // A strong subscription keeps the handler alive on its own, so the matching
            // Unsubscribe in ViewDestroy is what releases it.
            showUserProfileMessageToken = messenger.Subscribe<ShowUserProfileMessage>(async message =>
            {
                await SelectUser(message.UserId);
            }, MvxReference.Strong);
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            messenger.Unsubscribe<ShowUserProfileMessage>(showUserProfileMessageToken);
            base.ViewDestroy(viewFinishing);
        }
        #endregion

        #region Methods
        public async Task ReportUser()
        {
            await ProcessIsBusy(async () =>
            {
                // The report screen takes its input as a JSON string built from an anonymous
                // object with ReportType and ItemId.
                await NavigationService.Navigate<ReportViewModel, string>(JsonConvert.SerializeObject(new
                {
                    ReportType = ReportType.User,
                    ItemId = OtherUser.Id
                }));
            }, false);
        }

        public async Task BlockUser()
        {
            await ProcessIsBusy(async () =>
            {
                // Unblocking runs straight away, while blocking first asks for confirmation in a
                // popup; both reload the block list on success so IsBlockedUser and the menu
                // update.
                if (IsBlockedUser)
                {
                    var result = await ProcessBlockUser(IsBlockedUser, OtherUser.Id, blockedUsers);
                    if (result == Result.Success)
                    {
                        await SetBlockedUsers();
                    }
                }
                else
                {
                    popupService.ShowPopup($"Zablokuj użytkownika", $"Użytkownik {OtherUser.Username} zostanie zablokowany i nie będzie mógł wysyłać do Ciebie wiadomości.", "Potwierdź", async () =>
                    {
                        var result = await ProcessBlockUser(IsBlockedUser, OtherUser.Id, blockedUsers);
                        if (result == Result.Success)
                        {
                            await SetBlockedUsers();
                        }
                    }, "Anuluj", () => { }, true);
                }
            }, true);
        }

        /// <summary>
        /// Appends DTOs as models newest first, so a page of older messages from LoadMoreMessages
        /// lands after the ones already shown.
        /// </summary>
        public void SetMessages(List<MessageDTO> messages)
        {
            if (Messages == null)
            {
                Messages = new MvxObservableCollection<MessageModel>();
            }

            // Each sender is looked up among conversation.Users; the flag passed is true when the
            // sender is not the current user.
            Messages.AddRange(messages.OrderByDescending(x => x.Date).Select(x => new MessageModel(x, conversation.Users.FirstOrDefault(y => y.UserId == x.SenderId).User, "ic_sent", DefaultBackgroundColor, DefaultTextColor, x.SenderId != userService.UserId, messenger)));

            // Unread means addressed to the current user with no DisplayedDate; they are reported
            // to the service and then stamped locally so a later call won't report them again.
            var unreadMessageItems = messages.Where(x => x.RecipientId == userService.UserId && !x.DisplayedDate.HasValue).ToList();
            if (unreadMessageItems.Any())
            {
                messagesService.SetMessagesAsDisplayed(unreadMessageItems.Select(x => x.Id).ToList());
                unreadMessageItems.ForEach(x => x.DisplayedDate = DateTime.UtcNow);
            }
        }

        /// <summary>
        /// Entry point for a message received while the conversation is open; it is recorded in the
        /// DTO and shown as coming from OtherUser.
        /// </summary>
        public void AddMessage(MessageDTO message)
        {
            try
            {
                // Shown in the open conversation, it is displayed, as AddMessage reports it.
                message.DisplayedDate = DateTime.UtcNow;
                conversation.Messages.Add(message);
                AddMessage(new MessageModel(message, OtherUser, "ic_sent", DefaultBackgroundColor, DefaultTextColor, true, messenger));
            }
            catch (Exception ex)
            {
                analyticsService.LogError(ex);
            }
        }

        /// <summary>
        /// Adds the item and then rebuilds the whole collection sorted by date descending,
        /// replacing Messages so bindings see a new instance; for example, dates 10:05 and 10:00
        /// plus an added 10:03 end as 10:05, 10:03, 10:00.
        /// </summary>
        public void AddMessage(MessageModel message)
        {
            try
            {
                Messages.Add(message);
                Messages = new MvxObservableCollection<MessageModel>(Messages.OrderByDescending(x => x.MessageDTO.Date));
                ScrollToLastMessageEvent?.Invoke(this, EventArgs.Empty);

                // Marks the added message displayed on the server by its id.
                messagesService.SetMessagesAsDisplayed(new List<Guid> { message.Id });
            }
            catch (Exception ex)
            {
                analyticsService.LogError(ex);
            }
        }

        public async Task LoadMoreMessages()
        {
            // Fewer than 20 shown means the first page was not full, so there is nothing older to
            // fetch.
            if (noMoreMessages || Messages.Count < 20)
            {
                return;
            }

            await ProcessIsBusy(async () =>
            {
                loaderService.ShowLoader("Pobieranie danych...");
                // The page number goes up before the request; for example, from index 0 the first
                // call asks for page 1, and a reply of 12 messages sets noMoreMessages.
                var response = await messagesService.GetMessages(conversation.Id, ++index);
                if (response.Result == Result.Success)
                {
                    noMoreMessages = response.Value.Count < 20;
                    SetMessages(response.Value);
                }
                else
                {
                    // Rolls the page back so the same page is asked for on the next attempt.
                    index--;
                }
                loaderService.HideLoader();
            }, false);
        }

        /// <summary>
        /// Fetches the block list, and on success sets IsBlockedUser when any entry has the other
        /// user as BlockedUserId.
        /// </summary>
        private async Task SetBlockedUsers()
        {
            var responseModel = await accountService.GetBlockedUsers();
            if (responseModel.Result == Result.Success)
            {
                blockedUsers = responseModel.Value;
                IsBlockedUser = blockedUsers.Any(x => x.BlockedUserId == OtherUser.Id);
            }
            // Raised even when the fetch fails, so the menu redraws with the block state it
            // already holds.
            RefreshMenuEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Handles a ShowUserProfileMessage: checks connectivity, fetches the profile with a loader
        /// shown, then opens the profile screen or shows the default server message for the result.
        /// </summary>
        private async Task SelectUser(Guid userId)
        {
            if (!helperService.IsConnected)
            {
                ShowToast("Brak połączenia z siecią");
                return;
            }

            loaderService.ShowLoader("Pobieranie danych...");

            var responseModel = await _applicationService.GetUserProfile(userId);

            loaderService.HideLoader();

            if (responseModel.Result == Result.Success)
            {
                await NavigationService.Navigate<UserProfileViewModel, UserProfileDTO>(responseModel.Value);
            }
            else
            {
                ShowDefaultServerResponseMessage(responseModel.Result);
            }
        }
        #endregion
    }
}
