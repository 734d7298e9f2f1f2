/*
 * Lets the signed-in user change their frame, username and sex. ViewCreated seeds the editable
 * fields from the cached UserEntity. Frame picks and the sex popup change only view-model state.
 * SaveChangesCommand validates the username, writes the values into the cached entity, sends them
 * through accountService, and on success stores them via userService and closes the screen.
 * ViewCreated must run before the commands, since they rely on user, sexOptions and Frames.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using Melrivik.Core.Services;
using Melrivik.Core.Services.Interfaces;
using Melrivik.Data.Models;
using Melrivik.Data.Models.Entities;
using static Melrivik.Data.Models.Enums;
using Melrivik.Data.Models.ViewModels;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Melrivik.Core.ViewModels
{
    public class SettingsAccountViewModel : BaseViewModel
    {
        #region Variables

        /// <summary>
        /// The cached entity from userService. Saving edits this same object in place.
        /// </summary>
        private UserEntity user;

        /// <summary>
        /// Radio options for the sex popup. selectedSex holds the pending choice until a save
        /// succeeds.
        /// </summary>
        private List<RadioModel> sexOptions;
        private Sex selectedSex;
        private List<string> frames;

        #endregion

        #region Constructor

        public SettingsAccountViewModel(ILoggerFactory logProvider, IMvxNavigationService navigationService)
          : base(logProvider, navigationService)
        {
        }

        #endregion

        #region Methods override

        public override void ViewCreated()
        {
            base.ViewCreated();

            user = userService.User;

            // UnlockedItems is comma separated, and only entries starting with "frame_" are kept.
            // For example, "frame_gold,hat_red,frame_blue" gives two frames.
            frames = user.UnlockedItems.Split(',').Where(x => x.StartsWith("frame_")).ToList();

            Frame = user.Frame;
            Username = user.Username;
            Frames = new MvxObservableCollection<FrameModel>(frames.Select(x => new FrameModel(x)));
            // Must come after Frames is assigned, because SelectFrame walks that collection.
            SelectFrame(Frame);

            sexOptions = Common.GetDefaultSex(user.Sex);
            selectedSex = user.Sex;
            SexText = GetSexName(user.Sex);

            // False only for usernames that start with "User_".
            IsDisabledText = !user.Username.StartsWith("User_");
        }

        /// <summary>
        /// Marks every entry whose Name equals the given name and clears the rest. If the frame is
        /// not among the unlocked ones, nothing ends up selected.
        /// </summary>
        private void SelectFrame(string name)
        {
            for(int i = 0; i < Frames.Count; i++)
            {
                Frames[i].IsSelected = Frames[i].Name == name;
            }
        }

        /// <summary>
        /// Any value other than Male or Female gets the prompt text.
        /// </summary>
        private string GetSexName(Sex sex)
        {
            switch (sex)
            {
                case Sex.Male:
                    return "Mężczyzna";
                case Sex.Female:
                    return "Kobieta";
                default:
                    return "Wybierz płeć";
            }
        }

        #endregion

        #region Commands

        private IMvxCommand _changeSexCommand;
        public IMvxCommand ChangeSexCommand
        {
            // The confirm callback reads the selected radio option into selectedSex and the label.
            // The cancel callback rebuilds the options from the saved user.Sex, which discards any
            // picks made in the popup.
            get => _changeSexCommand ??
                (_changeSexCommand = new MvxCommand(() => {
                    ProcessIsBusy(() =>
                    {
                        popupService.ShowRadioGroupPopup("Wybierz płeć", sexOptions,
                        () =>
                        {
                            selectedSex = (Sex)sexOptions.FirstOrDefault(x => x.IsSelected).Value;
                            SexText = GetSexName(selectedSex);
                        },
                        ()=>
                        {
                            sexOptions = Common.GetDefaultSex(user.Sex);
                        });
                    });
                }));
        }

        private IMvxAsyncCommand _saveChangesCommand;
        public IMvxAsyncCommand SaveChangesCommand
        {
            get => _saveChangesCommand ??
                (_saveChangesCommand = new MvxAsyncCommand(async () => {
                    await ProcessIsBusy(async() =>
                    {
                        try
                        {
                            // The length check runs first, inclusive from 5 to 15. Only then does
                            // the pattern check allow ASCII letters and digits alone. "abc" fails
                            // on length, while "player_1" passes length but fails on the
                            // underscore.
                            if (Username.Length < 5 || Username.Length > 15)
                            {
                                ShowToast("Nazwa użytkownika powinna mieć długość od 5 do 15 znaków");
                                return;
                            }

                            var regItem = new Regex("^[a-zA-Z0-9]*$");
                            if (!regItem.Match(Username).Success)
                            {
                                ShowToast("Nazwa użytkownika zawiera nieprawidłowe znaki");
                                return;
                            }

                            // The cached entity is changed before the server call. If the call
                            // fails, it gets its stored values back.
                            var (storedFrame, storedUsername, storedSex) = (user.Frame, user.Username, user.Sex);
                            user.Frame = Frame;
                            user.Username = Username;
                            user.Sex = selectedSex;

                            loaderService.ShowLoader("Aktualizacja danych...");

                            // The mapped object is built from the entity that already holds the
                            // new values.
                            var result = await accountService.UpdateUser(Mapper.MapUser(user));

                            loaderService.HideLoader();
                            if (result != Result.Success)
                                (user.Frame, user.Username, user.Sex) = (storedFrame, storedUsername, storedSex);
                            // On Success NeedSyncUserData is cleared and the entity is persisted
                            // locally before the screen closes. AlreadyUsedUsername gets its own
                            // toast, and other results show the server message.
                            if (result == Result.Success)
                            {
                                user.NeedSyncUserData = false;
                                await userService.UpdateUser(user);
                                ShowToast("Dane konta zostały zaktualizowane");
                                await NavigationService.Close(this);
                            }
                            else if (result == Result.AlreadyUsedUsername)
                                ShowToast("Nazwa użytkownika jest juz zajęta");
                            else ShowDefaultServerResponseMessage(result);
                        }
                        catch (Exception ex)
                        {
                            // An exception can occur after ShowLoader, so the loader is hidden
                            // here too before the error is logged through analyticsService.
                            loaderService.HideLoader();
                            ShowToast("Błąd");
                            analyticsService.LogError(ex);
                        }
                    }, true);
                }));
        }

        private IMvxCommand<FrameModel> _selectFrameCommand;
        public IMvxCommand<FrameModel> SelectFrameCommand
        {
            get => _selectFrameCommand ??
                 (_selectFrameCommand = new MvxCommand<FrameModel>((frame) => {
                     ProcessIsBusy(() =>
                     {  
                         Frame = frame.Name;
                         SelectFrame(Frame);
                     });
                 }));
        }

        #endregion

        #region Properties

        /// <summary>
        /// Unlike the other properties it raises no change notification. The visible selection
        /// comes from FrameModel.IsSelected, which SelectFrame sets.
        /// </summary>
        public string Frame { get; set; }

        private MvxObservableCollection<FrameModel> _frames;
        public MvxObservableCollection<FrameModel> Frames
        {
            get => _frames;
            set { SetProperty(ref _frames, value); }
        }

        private string _username;
        public string Username
        {
            get => _username;
            set { SetProperty(ref _username, value); }
        }

        private string _sexText;
        public string SexText
        {
            get => _sexText;
            set { SetProperty(ref _sexText, value); }
        }

        private bool _isDisabledText;
        public bool IsDisabledText
        {
            get => _isDisabledText;
            set { SetProperty(ref _isDisabledText, value); }
        }

        #endregion
    }
}
