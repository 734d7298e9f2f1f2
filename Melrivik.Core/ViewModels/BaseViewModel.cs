/*
 * Gives every view model shared services, repositories, messenger and dispatcher, all resolved
 * from the MvvmCross IoC container in the constructor and exposed as public fields for subclasses.
 * IsBusy is the shared state that both ProcessIsBusy overloads use to drop overlapping commands.
 * Most helpers report outcomes as popupService toasts, and ShowDefaultServerResponseMessage turns
 * server Result codes into messages. Favorite toggling writes through the repository and then
 * flags the user for favorites sync, while messaging and blocking go through their services before
 * navigating or showing feedback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Melrivik.Core.Services.Interfaces;
using Melrivik.Data.Models.DTO;
using Melrivik.Data.Models.Entities;
using static Melrivik.Data.Models.Enums;
using Melrivik.Data.Repository;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

namespace Melrivik.Core.ViewModels
{
	public abstract class BaseViewModel : MvxNavigationViewModel
	{
		#region Services

		public readonly IUserService userService;
		public readonly IPopupService popupService;
		public readonly IHelperService helperService;
		public readonly IFirebaseAnalyticsService analyticsService;
		public readonly ILoaderService loaderService;
		public readonly IAccountService accountService;
		public readonly IMessagesService messagesService;

		#endregion

		#region Repositories

		public readonly IFavoriteRepository favoriteRepository;
		public readonly ILevelResultRepository levelResultRepository;
		public readonly ICategoryRepository categoryRepository;

		#endregion

		public readonly IMvxMessenger messenger;
		public readonly IMvxMainThreadAsyncDispatcher dispatcher;

		/// <summary>
		/// Callers create this; ViewDestroy cancels it when the view finishes before it completes,
		/// so code awaiting its Task gets a cancellation instead of waiting forever.
		/// </summary>
		public TaskCompletionSource<object> CloseCompletionSource { get; set; }
		public EventHandler RefreshAdapterEvent { get; set; }
		public EventHandler HideKeyboardEvent { get; set; }

		public BaseViewModel(ILoggerFactory logProvider, IMvxNavigationService navigationService) : base(logProvider,
			navigationService)
		{
			// Only the logger and navigation service come through the constructor, so subclasses
			// pass just those two; every interface resolved here must be registered in the
			// container before any view model is built.
			this.userService = Mvx.IoCProvider.Resolve<IUserService>();
			this.popupService = Mvx.IoCProvider.Resolve<IPopupService>();
			this.helperService = Mvx.IoCProvider.Resolve<IHelperService>();
			this.analyticsService = Mvx.IoCProvider.Resolve<IFirebaseAnalyticsService>();
			this.loaderService = Mvx.IoCProvider.Resolve<ILoaderService>();
			this.accountService = Mvx.IoCProvider.Resolve<IAccountService>();
			this.messagesService = Mvx.IoCProvider.Resolve<IMessagesService>();

			favoriteRepository = Mvx.IoCProvider.Resolve<IFavoriteRepository>();
			levelResultRepository = Mvx.IoCProvider.Resolve<ILevelResultRepository>();
			categoryRepository = Mvx.IoCProvider.Resolve<ICategoryRepository>();

			messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
			dispatcher = Mvx.IoCProvider.Resolve<IMvxMainThreadAsyncDispatcher>();
		}
		
		/// <summary>
		/// Guard shared by both ProcessIsBusy overloads: while it is true, new calls return without
		/// running their task.
		/// </summary>
		private bool _isBusy;

		public bool IsBusy
		{
			get => _isBusy;
			set => SetProperty(ref _isBusy, value);
		}
		
		private bool _isNotificationVisible;

		public bool IsNotificationVisible
		{
			get => _isNotificationVisible;
			set => SetProperty(ref _isNotificationVisible, value);
		}
		
		private bool _isNoAddedItemsVisible;

		public bool IsNoAddedItemsVisible
		{
			get => _isNoAddedItemsVisible;
			set => SetProperty(ref _isNoAddedItemsVisible, value);
		}

		#region Methods

		public override void ViewDestroy(bool viewFinishing = true)
		{
			if (viewFinishing && CloseCompletionSource != null && !CloseCompletionSource.Task.IsCompleted &&
			    !CloseCompletionSource.Task.IsFaulted)
			{
				CloseCompletionSource?.TrySetCanceled();
			}

			base.ViewDestroy(viewFinishing);
		}

		public void ShowToast(string message, bool isLongToast = false, bool isCancellable = false)
		{
			popupService.ShowToast(message, isLongToast, isCancellable);
		}

		public void ShowPopup(string title, string content, string firstButtonText, Action firstButtonAction,
			string secondButtonText = null, Action secondButtonAction = null, bool isCancelable = true)
		{
			popupService.ShowPopup(title, content, firstButtonText, firstButtonAction, secondButtonText,
				secondButtonAction, isCancelable);
		}

		public bool CheckIsFavorite(Guid setId)
		{
			// Blocks on the repository task to give a synchronous answer for the current user.
			return favoriteRepository.IsFavorite(setId, userService.UserId).Result;
		}

		/// <summary>
		/// Toggles the favorite for setId: if it is absent, a new FavoriteEntity with a fresh Id is
		/// added; if present, the (setId, user) pair is deleted. The returned bool says whether the
		/// toggle succeeded, not whether the set is now a favorite.
		/// </summary>
		public async Task<bool> UpdateFavoriteState(Guid setId)
		{
			if (!CheckIsFavorite(setId))
			{
				var favorite = new FavoriteEntity
				{
					Id = Guid.NewGuid(),
					ItemId = setId,
					UserId = userService.UserId
				};

				if (!await favoriteRepository.Add(favorite))
				{
					ShowToast("Błąd");
					return false;
				}
				
				ShowToast("Dodano do ulubionych");
			}
			else
			{
				if (!await favoriteRepository.Delete(setId, userService.UserId))
				{
					ShowToast("Błąd");
					return false;
				}
				
				ShowToast("Usunięto z ulubionych");
			}

			// Reached only after a successful add or delete, so a failed write leaves the user
			// record unchanged; this marks favorites for later sync and saves the user.
			userService.User.NeedSyncFavorites = true;
			userService.UpdateUser();
			return true;
		}
		
		public async Task UpdateFcmToken()
		{
			try
			{
				// Runs only when the static settings flag asks for a sync, the device is connected
				// and a token is stored.
				if (!SettingsService.NeedSyncFcmToken || !helperService.IsConnected)
					return;

				var token = SettingsService.FcmToken;
				if (string.IsNullOrEmpty(token))
					return;

				var updateTokenResult = await accountService.UpdateFcmToken(token);
				if (updateTokenResult == Result.Success)
				{
					// The flag is cleared only on Success, so any other result leaves it set and
					// the next call tries again.
					SettingsService.NeedSyncFcmToken = false;
				}
			}
			catch (Exception e)
			{
				// Errors are logged and swallowed, so callers do not have to handle exceptions.
				analyticsService.LogError(e);
			}
		}
		
		public async Task SendMessage(UserDTO selectedUser, bool closeView = false)
		{
			if (selectedUser == null)
			{
				ShowToast("Nie znaleziono użytkownika");
				return;
			}

			var conversationsResponse = await messagesService.GetConversations();

			if (conversationsResponse.Result == Result.Success)
			{
				var existedConversation =
					conversationsResponse.Value.FirstOrDefault(x => x.Users.Any(y => y.UserId == selectedUser.Id));
				if (existedConversation == null)
				{
					// No existing conversation: one is built locally with only the selected user
					// and no messages, then passed to the conversation screen; nothing here saves
					// it.
					var conversationId = Guid.NewGuid();

					existedConversation = new ConversationDTO
					{
						Id = conversationId,
						Users = new List<ConversationUserDTO>
						{
							new ConversationUserDTO
							{
								Id = Guid.NewGuid(),
								ConversationId = conversationId,
								UserId = selectedUser.Id,
								User = selectedUser,
							}
						},
						Messages = new List<MessageDTO>()
					};
				}

				await NavigationService.Navigate<ConversationViewModel, ConversationDTO>(existedConversation);

				if (closeView)
				{
					await NavigationService.Close(this);
				}
			}
			else
			{
				ShowDefaultServerResponseMessage(conversationsResponse.Result);
			}
		}

		public async Task ProcessIsBusy(Func<Task> task, bool isNetworkRequired = false)
		{
			if (IsBusy)
				return;
			
			IsBusy = true;

			await Task.Delay(50);

			if (isNetworkRequired && !helperService.IsConnected)
			{
				ShowPopup("Informacja",
					"Aby przejść dalej wymagane jest połączenie z siecią. Sprawdź połączenie i spróbuj ponownie.",
					"Zamknij", () => { }, null, null);
				// This path is outside the try block, so it must clear IsBusy itself.
				IsBusy = false;
				return;
			}

			// Busy is reset in finally, so a task that throws does not leave every later call ignored.
			try
			{
				await task.Invoke();

				// Timeline: a call at 0 ms starts work at about 50 ms; a task taking 300 ms is
				// followed by this 500 ms hold, so IsBusy stays true until about 850 ms and calls
				// in that window are ignored.
				await Task.Delay(500);
			}
			finally
			{
				IsBusy = false;
			}
		}
		
		/// <summary>
		/// Same guard for synchronous work, with a 200 ms lead-in and a toast instead of a popup
		/// when there is no network.
		/// </summary>
		public async Task ProcessIsBusy(Action task, bool isNetworkRequired = false)
		{
			if (IsBusy)
				return;
			
			IsBusy = true;

			await Task.Delay(200);

			if (isNetworkRequired && !helperService.IsConnected)
			{
				ShowToast("Brak połączenia z siecią");
				IsBusy = false;
				return;
			}

			try
			{
				// The action runs synchronously, so any asynchronous work it starts is not awaited
				// and IsBusy clears 500 ms after the action returns.
				task.Invoke();

				await Task.Delay(500);
			}
			finally
			{
				IsBusy = false;
			}
		}

		/// <summary>
		/// Maps known failure codes to their own toasts. Success and any code not listed fall to
		/// default, where showFailure decides whether the generic error toast appears.
		/// </summary>
		protected void ShowDefaultServerResponseMessage(Result result, bool showFailure = true)
		{
			switch (result)
			{
				case Result.AlreadyUsedUsername:
					ShowToast("Wprowadzona nazwa użytkownika jest aktualnie zajęta");
					break;
				case Result.AlreadyUsedEmail:
					ShowToast("Do podanego adresu email jest już przypisane konto");
					break;
				case Result.IncorrectData:
					ShowToast("Wprowadzono niepoprawne dane");
					break;
				case Result.IncorrectFormat:
					ShowToast("Nazwa użytkownika zawiera niewłaściwe znaki");
					break;
				case Result.IncorrectLength:
					ShowToast("Nazwa użytkownika powinna mieć długość od 5 do 15 znaków");
					break;
				case Result.IncorrectEmailFormat:
					ShowToast("Wprowadzono niepoprawny adres email");
					break;
				case Result.NotFoundUser:
					ShowToast("Użytkownik już nie istnieje");
					break;
				case Result.NotFoundFriendship:
					ShowToast("Nie znaleziono przyjaciela");
					break;
				case Result.NoServerConnection:
					ShowToast("Błąd połączenia z serwerem");
					break;
				default:
					if (showFailure)
						ShowToast("Błąd");
					break;
			}
		}

		protected async Task<Result> ProcessBlockUser(bool isBlockedUser, Guid userId,
			List<BlockedUserDTO> blockedUsers)
		{
			loaderService.ShowLoader(isBlockedUser ? "Odblokowywanie użytkownika..." : "Blokowanie użytkownika...");

			// If isBlockedUser is true, the user is unblocked using the Id of the entry in
			// blockedUsers where the current user blocked userId; if false, userId is blocked
			// directly.
			var result = isBlockedUser
				? await accountService.UnblockUser(blockedUsers.FirstOrDefault(x =>
					x.UserId == userService.UserId && x.BlockedUserId == userId).Id)
				: await accountService.BlockUser(userId);

			// The loader is hidden before any toast is shown.
			loaderService.HideLoader();

			if (result == Result.Success)
			{
				ShowToast(isBlockedUser ? "Użytkownik został odblokowany." : "Użytkownik został zablokowany.");
			}
			else
			{
				ShowDefaultServerResponseMessage(result);
			}

			// The raw Result is returned so callers can update their own blocked state.
			return result;
		}

		#endregion
	}
}
