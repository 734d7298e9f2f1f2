/*
 * Shows another user's profile, which arrives as a navigation parameter. Prepare copies that
 * profile into display strings and flags. Initialize then loads the current user's friend links
 * and blocked users from services to set the friend-button caption and the block flag, and builds
 * the per-level achievement list. Commands and public methods act on the stored profile. The
 * friend command picks invite, cancel or delete by comparing the current caption with three fixed
 * texts, then reloads the friend links. Prepare must run before every other member, because all of
 * them read the profile field it sets.
 */
using Melrivik.Core.Services.Interfaces;
using Melrivik.Data.Models;
using Melrivik.Data.Models.DTO;
using static Melrivik.Data.Models.Enums;
using Melrivik.Data.Models.Http;
using Melrivik.Data.Models.ViewModels;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Melrivik.Core.ViewModels
{
    /// <summary>
    /// Implementing IMvxViewModel&lt;UserProfileDTO&gt; is what makes MvvmCross call Prepare with
    /// the profile passed to Navigate, before Initialize runs.
    /// </summary>
    public class UserProfileViewModel : BaseAppearanceViewModel, IMvxViewModel<UserProfileDTO>
    {
        private readonly IFriendsService _friendsService;
        /// <summary>
        /// The current user's friend links. This list stays null until a GetFriends call succeeds
        /// and is replaced by each later successful fetch; the delete branch also removes one entry
        /// locally.
        /// </summary>
        private List<FriendDTO> friends;
        /// <summary>
        /// Set only by a successful GetBlockedUsers call, and handed to ProcessBlockUser when
        /// blocking or unblocking.
        /// </summary>
        private List<BlockedUserDTO> blockedUsers;

        /// <summary>
        /// Assigned once in Prepare and read by every later step, including the commands, the event
        /// handlers and ViewAppeared.
        /// </summary>
        public UserProfileDTO userProfile;

        #region properties
        private IMvxAsyncCommand _sendMessageCommand;
        private IMvxAsyncCommand _showAchievementsCommand;
        private IMvxAsyncCommand<AchievementModel> _showAchievementInfoCommand;
        private IMvxAsyncCommand _inviteToFriendsCommand;

        /// <summary>
        /// A plain property that raises no change notification. Views learn of a new value only
        /// through RefreshMenuEvent, which RefreshBlockInfo raises after updating it.
        /// </summary>
        public bool IsBlockedUser { get; set; }

        /// <summary>
        /// Raised at the end of every RefreshBlockInfo call, even when the fetch failed and
        /// IsBlockedUser kept its old value.
        /// </summary>
        public EventHandler RefreshMenuEvent { get; set; }
        /// <summary>
        /// Raised only on Android, with a null sender, once Achievements has been replaced in
        /// Initialize.
        /// </summary>
        public EventHandler UpdateRecyclerViewEvent { get; set; }
        #endregion

        public string ImageFolder
        {
            get
            {
                return helperService.ImageFolder;
            }
        }

        /// <summary>
        /// These three captions also act as the friend button's state. InviteToFriendsCommand
        /// compares FriendButtonText with them to choose its action, so they must stay distinct
        /// from one another.
        /// </summary>
        private readonly string inviteText = "Zaproś do przyjaciół";
        private readonly string cancelText = "Anuluj zaproszenie do przyjaciół";
        private readonly string deleteText = "Usuń z przyjaciół";

        #region mvvm properties
        private MvxObservableCollection<AchievementModel> _achievements;
        public MvxObservableCollection<AchievementModel> Achievements
        {
            get { return _achievements; }
            set { SetProperty(ref _achievements, value); }
        }

        private int _levelProgress;
        public int LevelProgress
        {
            get { return _levelProgress; }
            set { SetProperty(ref _levelProgress, value); }
        }

        private string _username;
        public string Username
        {
            get { return _username; }
            set { SetProperty(ref _username, value); }
        }

        private string _frame;
        public string Frame
        {
            get { return _frame; }
            set { SetProperty(ref _frame, value); }
        }

        private string _level;
        public string Level
        {
            get { return _level; }
            set { SetProperty(ref _level, value); }
        }

        private string _banText;
        public string BanText
        {
            get { return _banText; }
            set { SetProperty(ref _banText, value); }
        }

        private string _learnMinutes;
        public string LearnMinutes
        {
            get { return _learnMinutes; }
            set { SetProperty(ref _learnMinutes, value); }
        }

        private string _completedLearns;
        public string CompletedLearns
        {
            get { return _completedLearns; }
            set { SetProperty(ref _completedLearns, value); }
        }

        private string _registrationDate;
        public string RegistrationDate
        {
            get { return _registrationDate; }
            set { SetProperty(ref _registrationDate, value); }
        }

        private string _lastActivity;
        public string LastActivity
        {
            get { return _lastActivity; }
            set { SetProperty(ref _lastActivity, value); }
        }

        private string _averageResult;
        public string AverageResult
        {
            get { return _averageResult; }
            set { SetProperty(ref _averageResult, value); }
        }

        private string _friendButtonText;
        public string FriendButtonText
        {
            get { return _friendButtonText; }
            set { SetProperty(ref _friendButtonText, value); }
        }

        private string _achievementsText;
        public string AchievementsText
        {
            get { return _achievementsText; }
            set { SetProperty(ref _achievementsText, value); }
        }

        private string _achievementsIcon;
        public string AchievementsIcon
        {
            get { return _achievementsIcon; }
            set { SetProperty(ref _achievementsIcon, value); }
        }

        private bool _isBannedVisible;
        public bool IsBannedVisible
        {
            get { return _isBannedVisible; }
            set { SetProperty(ref _isBannedVisible, value); }
        }

        private bool _isButtonsVisible;
        public bool IsButtonsVisible
        {
            get { return _isButtonsVisible; }
            set { SetProperty(ref _isButtonsVisible, value); }
        }

        private bool _isAchievementsVisible;
        public bool IsAchievementsVisible
        {
            get { return _isAchievementsVisible; }
            set { SetProperty(ref _isAchievementsVisible, value); }
        }
        #endregion

        public UserProfileViewModel(ILoggerFactory logProvider, IMvxNavigationService navigationService, IFriendsService friendsService)
           : base(logProvider, navigationService)
        {
            _friendsService = friendsService;
        }

        public void Prepare(UserProfileDTO parameter)
        {
            userProfile = parameter;

            Username = userProfile.User.Username;
            Frame = userProfile.User.Frame;
            Level = userProfile.User.Level.ToString();
            // The cast truncates to whole minutes, so 150 seconds gives 2.5 minutes and is shown
            // as "2".
            LearnMinutes = ((int)TimeSpan.FromSeconds(userProfile.LearnSeconds).TotalMinutes).ToString();
            CompletedLearns = userProfile.CompletedLearns.ToString();
            // Converted to local time and shown as the culture's short date, a space, then its
            // short time.
            RegistrationDate = userProfile.User.RegistrationDate.ToLocalTime().ToShortDateString() + " " + userProfile.User.RegistrationDate.ToLocalTime().ToShortTimeString();
            LastActivity = userProfile.User.LastActivity.ToLocalTime().ToShortDateString() + " " + userProfile.User.LastActivity.ToLocalTime().ToShortTimeString();
            LevelProgress = Helpers.GetProgress(userProfile.User.Experience);
            // The "0" format rounds to a whole number, so an average of 87.6 is shown as "88 %".
            AverageResult = string.Format("{0:0} %", userProfile.AverageResult);

            // Both counts go up to each achievement's own MaxLevel: with MaxLevels 3, 3, 5 and 1 the
            // total shown is 12.
            AchievementsText = "Odblokowane osiągnięcia: " + $"{GetUnlockedAchievementsCount(userProfile.User.Achievements)}/{userProfile.User.Achievements.Sum(x => x.MaxLevel)}";
            // The down arrow matches the initial collapsed state, since IsAchievementsVisible
            // starts as false.
            AchievementsIcon = "ic_arrow_down";

            // The banner appears only when the user is banned and also has an expiry date. A ban
            // with a null BanExpireDate leaves BanText unset and IsBannedVisible false.
            if (userProfile.User.IsBanned)
            {
                if (userProfile.User.BanExpireDate != null)
                {
                    BanText = "konto zablokowane do " + userProfile.User.BanExpireDate.Value.ToLocalTime().ToShortDateString();
                    IsBannedVisible = true;
                }
            }

            // The buttons are hidden when the profile belongs to the signed-in user. In that case
            // RefreshFriendButtonText never sets a caption.
            IsButtonsVisible = userService.UserId != userProfile.User.Id;
        }

        public override async Task Initialize()
        {
            await base.Initialize();
            // Runs after Prepare, so IsButtonsVisible is already set. If the fetch fails, friends
            // and the button caption stay null, and the friend button then does nothing.
            await RefreshFriendButtonText();
            // Reloads the block state after the friend links. This call also raises
            // RefreshMenuEvent.
            await RefreshBlockInfo();

            // Built from the profile data alone, so the achievement list appears even if both
            // fetches above failed.
            Achievements = new MvxObservableCollection<AchievementModel>(GetAchievements(userProfile.User.Achievements));

            if (helperService.CurrentOS == OS.Android)
                UpdateRecyclerViewEvent?.Invoke(null, EventArgs.Empty);
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // The profile owner's appearance is applied each time the view appears, not just once.
            SetAppearance(userProfile.User.Appearance);
        }

        /// <summary>
        /// Expands each achievement into one entry per level, from 1 to MaxLevel, sorted by
        /// AchievementType. Level i is unlocked when Level is at least i. For example, MaxLevel 3
        /// with Level 2 yields three entries, and the first two are unlocked. A MaxLevel of 0 adds
        /// nothing.
        /// </summary>
        private List<AchievementModel> GetAchievements(List<AchievementDTO> achievementsDTO)
        {
            List<AchievementModel> achievements = new List<AchievementModel>();

            foreach (var achievementDTO in achievementsDTO.OrderBy(x => x.AchievementType))
            {
                for (int i = 1; i <= achievementDTO.MaxLevel; i++)
                {
                    bool isUnlocked = achievementDTO.Level >= i;

                    achievements.Add(new AchievementModel(
                        Helpers.GetAchievementName(achievementDTO.AchievementType, i),
                        Helpers.GetAchievementDescription(achievementDTO.AchievementType, i),
                        Helpers.GetAchievementIcon(achievementDTO.AchievementType, i),
                        isUnlocked
                    ));
                }
            }

            return achievements;
        }

        /// <summary>
        /// The tests run in order. Any confirmed link where the profile user is sender or recipient
        /// gives the delete caption. Otherwise a pending link from the current user to the profile
        /// user gives the cancel caption. Anything else, including a pending invite sent by the
        /// profile user, gives the invite caption. A failed fetch leaves the list and the caption
        /// as they were.
        /// </summary>
        private async Task RefreshFriendButtonText()
        {
            ResponseModel<List<FriendDTO>> resp = await _friendsService.GetFriends();

            if (resp.Result == Result.Success)
            {
                friends = resp.Value;

                if (IsButtonsVisible)
                {
                    if (friends.Any(x => ((x.SenderUserId == userProfile.User.Id || x.RecipientUserId == userProfile.User.Id) && x.IsConfirmed)))
                        FriendButtonText = deleteText;
                    else if (friends.Any(x => (x.SenderUserId == userService.UserId && x.RecipientUserId == userProfile.User.Id) && x.IsConfirmed == false))
                        FriendButtonText = cancelText;
                    else
                        FriendButtonText = inviteText;
                }
            }
        }

        /// <summary>
        /// On success, the flag is true when any blocked entry has the profile user's id. On
        /// failure, the old list and flag remain.
        /// </summary>
        private async Task RefreshBlockInfo()
        {
            ResponseModel<List<BlockedUserDTO>> resp = await accountService.GetBlockedUsers();

            if (resp.Result == Result.Success)
            {
                blockedUsers = resp.Value;
                IsBlockedUser = blockedUsers.Any(x => x.BlockedUserId == userProfile.User.Id);
            }

            RefreshMenuEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Applies the same per-level rule as GetAchievements, so this count equals the number of
        /// unlocked entries shown. Each achievement adds its Level, capped at MaxLevel: Level 5
        /// with MaxLevel 3 adds 3, and Level 2 with MaxLevel 3 adds 2.
        /// </summary>
        private int GetUnlockedAchievementsCount(List<AchievementDTO> achievements)
        {
            int count = 0;

            foreach (AchievementDTO achievement in achievements)
            {
                for (int i = 1; i <= achievement.MaxLevel; i++)
                {
                    if (achievement.Level >= i)
                        count++;
                }
            }

            return count;
        }

        public IMvxAsyncCommand SendMessageCommand
        {
            get
            {
                // Each command is created on first access and then cached in its backing field, so
                // bindings always receive the same instance.
                return _sendMessageCommand ?? (_sendMessageCommand = new MvxAsyncCommand(async () => await ProcessIsBusy(async () => { await SendMessage(userProfile.User, false); }, true)));
            }
        }

        public IMvxAsyncCommand ShowAchievementsCommand
        {
            get
            {
                return _showAchievementsCommand ?? (_showAchievementsCommand = new MvxAsyncCommand(async () => await ProcessIsBusy(() =>
                {
                    // Flipping visibility and the icon together keeps the arrow pointing up while
                    // the list is open and down while it is closed.
                    IsAchievementsVisible = !IsAchievementsVisible;
                    AchievementsIcon = IsAchievementsVisible ? "ic_arrow_up" : "ic_arrow_down";
                }, false)));
            }
        }

        public IMvxAsyncCommand<AchievementModel> ShowAchievementInfoCommand
        {
            get
            {
                return _showAchievementInfoCommand ?? (_showAchievementInfoCommand = new MvxAsyncCommand<AchievementModel>(async (item) => await ProcessIsBusy(() =>
                {
                    // The item comes from the tapped list entry. The popup's close action does
                    // nothing.
                    ShowPopup(item.Name, item.Description, "Zamknij", () => { });
                }, false)));
            }
        }

        /// <summary>
        /// An already blocked user goes straight to ProcessBlockUser with no prompt. Otherwise a
        /// confirmation popup runs first, and its callback reads IsBlockedUser at the moment of
        /// confirmation. After a successful result, both paths reload the block info so the flag
        /// and the menu update.
        /// </summary>
        public async Task BlockUser()
        {
            await ProcessIsBusy(async () =>
            {
                if (IsBlockedUser)
                {
                    Result result = await ProcessBlockUser(IsBlockedUser, userProfile.User.Id, blockedUsers);

                    if (result == Result.Success)
                        await RefreshBlockInfo();
                }
                else
                {
                    popupService.ShowPopup("Zablokuj użytkownika", $"Użytkownik {userProfile.User.Username} zostanie zablokowany i nie będzie mógł wysyłać do Ciebie wiadomości.", "Potwierdź", async () =>
                    {
                        Result result = await ProcessBlockUser(IsBlockedUser, userProfile.User.Id, blockedUsers);

                        if (result == Result.Success)
                            await RefreshBlockInfo();
                    }, "Anuluj", () => { }, true);
                }
            }, true);
        }

        public async Task ReportUser()
        {
            // The report target is passed as a JSON string of an anonymous object. The ReportType
            // and ItemId property names must match whatever ReportViewModel deserializes.
            await ProcessIsBusy(async () => { await NavigationService.Navigate<ReportViewModel, string>(JsonConvert.SerializeObject(new { ReportType = ReportType.User, ItemId = userProfile.User.Id })); }, false);
        }

        public IMvxAsyncCommand InviteToFriendsCommand
        {
            get
            {
                return _inviteToFriendsCommand ?? (_inviteToFriendsCommand = new MvxAsyncCommand(async () => await ProcessIsBusy(async () =>
                {
                    // The action follows the caption set by the last RefreshFriendButtonText, so
                    // the caption and the friends list must come from the same fetch.
                    if (FriendButtonText == inviteText)
                    {
                        // A pending link sent by the profile user gets an information popup
                        // instead of a second invitation.
                        if (friends.Any(x => x.SenderUserId == userProfile.User.Id && x.IsConfirmed == false))
                        {
                            ShowPopup("Informacja", $"Użytkownik {userProfile.User.Username} zaprosił Cie już do przyjaciół.", "Rozumiem", () => { });
                        }
                        else
                        {
                            loaderService.ShowLoader("Wysyłanie zaproszenia do przyjaciół...");
                            // The loader is hidden straight after the call, whether it succeeded
                            // or not.
                            ResponseMessage resp = await _friendsService.InviteFriend(userProfile.User.Id);
                            loaderService.HideLoader();

                            if (resp.Result == Result.Success)
                            {
                                // A successful invite response must carry the new link's id as a
                                // GUID string in Message. Otherwise Guid.Parse throws before the
                                // toast and the refresh run.
                                messenger.Publish(new AddInvitationMessage(this, new FriendDTO
                                {
                                    Id = Guid.Parse(resp.Message),
                                    SenderUserId = userService.UserId,
                                    SenderUser = Mapper.MapUser(userService.User),
                                    RecipientUserId = userProfile.User.Id,
                                    RecipientUser = userProfile.User,
                                    Date = DateTime.UtcNow
                                }));

                                ShowToast("Zaproszenie do przyjaciół zostało wysłane.");

                                // Reloading switches the caption to cancel, because the new
                                // pending link now appears in the fetched list.
                                await RefreshFriendButtonText();
                            }
                            else
                                ShowDefaultServerResponseMessage(resp.Result);
                        }
                    }
                    else if (FriendButtonText == cancelText)
                    {
                        loaderService.ShowLoader("Anulowanie zaproszenia do przyjaciół...");

                        // Takes the first link whose recipient is the profile user. This matches
                        // the pending invite that produced the cancel caption.
                        FriendDTO friend = friends.FirstOrDefault(x => x.RecipientUserId == userProfile.User.Id);
                        Result result = await _friendsService.CancelFriendInvitation(friend.Id);

                        loaderService.HideLoader();

                        if (result == Result.Success)
                        {
                            ShowToast("Zaproszenie do przyjaciół zostało anulowane.");

                            messenger.Publish(new DeleteInvitationMessage(this, friend.Id));

                            await RefreshFriendButtonText();
                        }
                        else
                            ShowDefaultServerResponseMessage(result);
                    }
                    else if (FriendButtonText == deleteText)
                    {
                        // Deletion runs only if the user confirms. Cancelling does nothing.
                        popupService.ShowPopup("Usuń przyjaciela", $"Użytkownik {userProfile.User.Username} zostanie usunięty z grona przyjaciół.", "Potwierdź", async () =>
                        {
                            loaderService.ShowLoader("Usuwanie przyjaciela...");

                            FriendDTO friend = friends.FirstOrDefault(x => (x.SenderUserId == userProfile.User.Id || x.RecipientUserId == userProfile.User.Id));
                            Result result = await _friendsService.DeleteFriend(friend.Id);

                            loaderService.HideLoader();

                            if (result == Result.Success)
                            {
                                // The link is removed locally before the refetch, so the list
                                // stays correct even if that refresh fails.
                                friends.Remove(friend);

                                ShowToast($"Usunięto {userProfile.User.Username} z przyjaciół.");

                                messenger.Publish(new DeleteFriendMessage(this, friend.Id));

                                await RefreshFriendButtonText();
                            }
                            else
                                ShowDefaultServerResponseMessage(result);
                        }, "Anuluj", () => { }, true);
                    }
                }, true)));
            }
        }
    }
}
