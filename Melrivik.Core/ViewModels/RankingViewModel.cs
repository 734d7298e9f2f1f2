/*
 * Shows a ranking list passed in on navigation, with a header for the current user built from the
 * cached user entity and that user's rank position fetched once on first appearance. Selecting a
 * row or the user's own header goes through SelectUser. SelectUser checks connectivity, loads the
 * profile and navigates to UserProfileViewModel, all wrapped in ProcessIsBusy.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Melrivik.Core.Services.Interfaces;
using Melrivik.Data.Models.DTO;
using Melrivik.Data.Models.Entities;
using static Melrivik.Data.Models.Enums;
using Melrivik.Data.Models.ViewModels;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Melrivik.Core.ViewModels
{
    public class RankingViewModel : BaseViewModel,
        IMvxViewModel<List<RankingUserModel>>
    {
        #region Services

        private readonly IApplicationService _applicationService;

        #endregion

        #region Variables

        /// <summary>
        /// Limits the position request to the first appearance of this instance. It is set after
        /// the request returns, whether or not that request succeeded.
        /// </summary>
        private bool isViewAppeared = false;

        #endregion

        #region Constructor

        public RankingViewModel(ILoggerFactory logProvider, IMvxNavigationService navigationService,
            IApplicationService applicationService) : base(logProvider, navigationService)
        {
            _applicationService = applicationService;
        }

        #endregion

        #region Methods override

        /// <summary>
        /// Fills the header from userService.User. For example, username "player1" at level 7 gives
        /// "player1 Lv. 7", and an experience of 120 is appended after the points label.
        /// </summary>
        public void Prepare(List<RankingUserModel> rankingUserModels)
        {
            Users = new MvxObservableCollection<RankingUserModel>(rankingUserModels);

            UserEntity user = userService.User;
            Username = string.Format("{0} Lv. {1}", user.Username, user.Level);
            Experience = string.Format("Punkty: {0}", user.Experience);
            Image = user.Image;
            Frame = user.Frame;
        }

        /// <summary>
        /// A failed request falls back to position 0, which is passed to
        /// Helpers.GetHexagonImageByPosition and shown as "0". Since isViewAppeared is still set, a
        /// failed fetch is not retried on later appearances.
        /// </summary>
        public override async void ViewAppeared()
        {
            base.ViewAppeared();

            if (isViewAppeared)
                return;

            var result = await accountService.GetRankingPosition();
            var position = result.Result == Result.Success ? result.Value : 0;
            HexagonImage = Helpers.GetHexagonImageByPosition(position);
            Position = position.ToString();
            isViewAppeared = true;
        }

        #endregion

        #region Commands

        private IMvxAsyncCommand _showUserProfileCommand;
        public IMvxAsyncCommand ShowUserProfileCommand
        {
            // Created lazily on first read and reused afterwards. It opens the current user's own
            // profile through the same path as a ranking row.
            get => _showUserProfileCommand ??
                (_showUserProfileCommand = new MvxAsyncCommand(async() =>
                {
                    await ProcessIsBusy(async() =>
                    {
                        await SelectUser(userService.UserId);
                    });
                }));
        }

        private IMvxAsyncCommand<RankingUserModel> _selectUserCommand;
        public IMvxAsyncCommand<RankingUserModel> SelectUserCommand
        {
            // Uses the Id of the tapped RankingUserModel. Like the header command, it runs inside
            // ProcessIsBusy.
            get => _selectUserCommand ??
                (_selectUserCommand = new MvxAsyncCommand<RankingUserModel>(async (user) => {
                    await ProcessIsBusy(async () =>
                    {
                        await SelectUser(user.Id);
                    });
                }));
        }

        #endregion

        #region Methods

        /// <summary>
        /// When offline it shows a toast and returns before any loader is shown. Otherwise the
        /// loader is hidden before the result is checked. On Success it navigates with the profile
        /// DTO, and any other result shows the server message.
        /// </summary>
        private async Task SelectUser(Guid userId)
        {
            if (!helperService.IsConnected)
            {
                ShowToast("Brak połączenia z siecią");
                return;
            }

            loaderService.ShowLoader("Pobieranie danych...");

            var result = await _applicationService.GetUserProfile(userId);

            loaderService.HideLoader();
            if (result.Result == Result.Success)
                await NavigationService.Navigate<UserProfileViewModel, UserProfileDTO>(result.Value);
            else ShowDefaultServerResponseMessage(result.Result);
        }

        #endregion

        #region Properties

        private MvxObservableCollection<RankingUserModel> _users;
        public MvxObservableCollection<RankingUserModel> Users
        {
            get => _users;
            set { SetProperty(ref _users, value); }
        }

        private string _experience;
        public string Experience
        {
            get => _experience;
            set { SetProperty(ref _experience, value); }
        }

        private string _username;
        public string Username
        {
            get => _username;
            set { SetProperty(ref _username, value); }
        }

        private string _position;
        /// <summary>
        /// Holds the rank number as text, set from the integer position in ViewAppeared.
        /// </summary>
        public string Position
        {
            get => _position;
            set { SetProperty(ref _position, value); }
        }

        private string _hexagonImage;
        public string HexagonImage
        {
            get => _hexagonImage;
            set { SetProperty(ref _hexagonImage, value); }
        }

        private string _frame;
        public string Frame
        {
            get => _frame;
            set { SetProperty(ref _frame, value); }
        }

        private byte[] _image;
        public byte[] Image
        {
            get => _image;
            set { SetProperty(ref _image, value); }
        }

        #endregion
    }
}
