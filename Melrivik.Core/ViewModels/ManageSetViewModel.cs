/*
 * Backs a screen that creates a word set or edits an existing one. The SetEntity overload of
 * Prepare sets IsEdit and keeps that set, while the Guid overload only records a folder to
 * preselect. On the first ViewAppeared a background task builds the folder list and fills Name,
 * SelectedFolder, IsPrivate and Words, either from the existing set or for a new SetEntity owned
 * by the current user. AddWordCommand commits the pairs typed into PolishValue and EnglishValue to
 * Words, and Edit and Delete act on single entries. SaveCommand waits for the load, validates,
 * copies the screen state into _set and adds or updates it.
 */
using Melrivik.Data.Models.Entities;
using static Melrivik.Data.Models.Enums;
using Melrivik.Data.Models.ViewModels;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Melrivik.Core.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Melrivik.Core.ViewModels
{
    /// <summary>
    /// Edytuj zestaw
    /// </summary>
    public class ManageSetViewModel : BaseViewModel, IMvxViewModel<SetEntity>, IMvxViewModel<Guid>
    {
        private readonly ICategoryService _categoryService;

        /// <summary>
        /// True only after Prepare(SetEntity). It chooses between copying the given set on load and
        /// creating a new one, and between UpdateSet and AddSet on save.
        /// </summary>
        public bool IsEdit { get; private set; }

        /// <summary>
        /// Folders starts with a placeholder entry whose Id is Guid.Empty. Choosing it saves the
        /// set with no folder, and it is the fallback when no other folder matches.
        /// </summary>
        public FolderModel SelectedFolder { get; set; }
        public List<FolderModel> Folders { get; set; }

        /// <summary>
        /// The word open in the editor, or null when the editor is adding a new pair;
        /// AddWordCommand overwrites it in place when it is set, and HideWordViewCommand clears it.
        /// </summary>
        private WordModel selectedWord;
        /// <summary>
        /// In edit mode this is the entity passed to Prepare; otherwise the load task creates it.
        /// Its Id becomes the SetId of every saved word.
        /// </summary>
        private SetEntity _set;
        private Guid? folderId;
        private Task loadTask;

        public EventHandler UpdateCursorPositionEvent { get; set; }
        /// <summary>
        /// Set to true when the editor is opened on a word and after each addition, edit or
        /// deletion; it is never reset to false here.
        /// </summary>
        public bool HasChanges { get; set; }

        public ManageSetViewModel(ILoggerFactory logProvider, IMvxNavigationService navigationService, ICategoryService categoryService) : base(logProvider, navigationService)
        {
            this._categoryService = categoryService;
        }

        public void Prepare(SetEntity set)
        {
            IsEdit = true;
            _set = set;
        }

        public void Prepare(Guid folderId)
        {
            this.folderId = folderId;
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            // Loaded once: a view that appears again (after a resume) keeps the words being added
            // or edited and the new set's Id.
            if (loadTask != null)
                return;

            loadTask = Task.Run(async () =>
            {
                Folders = new List<FolderModel>()
                { 
                    new FolderModel(Guid.Empty, ".")
                };

                Folders.AddRange((await _categoryService.GetFolders(false)).Select(x => new FolderModel(x)));

                if (IsEdit)
                {
                    Name = _set.Name;
                    // A set without FolderId leaves SelectedFolder null, and so does a FolderId
                    // absent from the list; both cases fall back to the placeholder below.
                    if (_set.FolderId.HasValue)
                        SelectedFolder = Folders.FirstOrDefault(x => x.Id == _set.FolderId);

                    // Only true is copied, and assigning it runs the IsPrivate setter's VIP check,
                    // so for a user whose VipExpiredDate has passed the set loads as not private
                    // and a toast is shown.
                    if (_set.IsPrivate)
                        IsPrivate = _set.IsPrivate;

                    // The words are copied into new WordModel objects, so editing them leaves
                    // _set.Words untouched until SaveCommand replaces that list.
                    Words = new MvvmCross.ViewModels.MvxObservableCollection<WordModel>(_set.Words.Select(x => new WordModel()
                    {
                        Id = x.Id,
                        EnglishValue = x.EnglishValue,
                        PolishValue = x.PolishValue
                    }));
                    IsNoAddedItemsVisible = !Words.Any();
                }
                else
                {
                    // Owner image, frame, name and user id are taken from the signed-in user at
                    // load time, and Type marks the set as user-made.
                    _set = new SetEntity()
                    {
                        Id = Guid.NewGuid(),
                        OwnerImage = userService.User.Image,
                        OwnerFrame = userService.User.Frame,
                        OwnerName = userService.User.Username,
                        UserId = userService.User.Id,
                        Type = SetType.User
                    };
                    Words = new MvvmCross.ViewModels.MvxObservableCollection<WordModel>();
                    if (folderId.HasValue)
                        SelectedFolder = Folders.FirstOrDefault(x => x.Id == folderId.Value);
                }

                // Example: a new set opened with a folder id that is not in the list, or with no
                // folder id, ends up on the placeholder with Guid.Empty.
                if (SelectedFolder == null)
                    SelectedFolder = Folders.First();

                RefreshAdapterEvent?.Invoke(this, EventArgs.Empty);
            });
            // A failed load is reported, and leaves nothing that SaveCommand could save.
            loadTask.ContinueWith(t =>
            {
                analyticsService.LogError(t.Exception);
                ShowToast("Błąd");
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Edycja słowa
        /// </summary>
        /// <param name="word"></param>
        public void Edit(WordModel word)
        {
            selectedWord = word;

            // The editor fields get the word's values, and the word itself changes only when
            // AddWordCommand succeeds.
            PolishValue = word.PolishValue;
            EnglishValue = word.EnglishValue;

            UpdateCursorPositionEvent?.Invoke(this, EventArgs.Empty);
            IsWordViewVisible = true;
            HasChanges = true;
        }

        /// <summary>
        /// usuwanie słowa
        /// </summary>
        /// <param name="id"></param>
        public void Delete(Guid id)
        {
            // An id with no match yields null, which Remove ignores, so nothing is removed, yet
            // the refresh and flags below still run.
            Words.Remove(Words.FirstOrDefault(x => x.Id == id));
            RefreshAdapterEvent?.Invoke(null, EventArgs.Empty);
            IsNoAddedItemsVisible = !Words.Any();
            HasChanges = true;
        }

        public async Task DeleteSet()
        {
            await ProcessIsBusy(
                () =>
                {
                    // Nothing is deleted until the confirm callback runs. On success the user is
                    // flagged for set sync and saved, and this screen closes; the cancel callback
                    // does nothing.
                    ShowPopup("Usuń", "Jestes pewien że chcesz usunać ten zestaw?", "Usuń zestaw", async () =>
                    {
                        if (await _categoryService.DeleteSet(_set.Id))
                        {
                            userService.User.NeedSyncSets = true;
                            userService.UpdateUser();
                            ShowToast("Zestaw został usunięty");
                            await NavigationService.Close(this);
                        }
                        else
                            ShowToast("Błąd");
                    }, "Anuluj", () =>
                    {

                    });
                });
        }

        private IMvxCommand _showPrivateInfoCommand;
        /// <summary>
        /// Each command is created on first access and cached in its backing field, so bindings
        /// always get the same instance.
        /// </summary>
        public IMvxCommand ShowPrivateInfoCommand => _showPrivateInfoCommand = _showPrivateInfoCommand ?? new MvxCommand(() =>
        {
            ProcessIsBusy(() =>
            {
                ShowPopup("Zestaw prywatny", "Zestaw będzie widoczny tylko dla Ciebie i użytkowników dla których został udostępniony.", "Zamknij", () =>
                {

                }, null, null, true);
            });
        });

        private IMvxCommand _showWordViewCommand;
        public IMvxCommand ShowWordViewCommand => _showWordViewCommand = _showWordViewCommand ?? new MvxCommand(() =>
          {
              ProcessIsBusy(() =>
              {
                  IsWordViewVisible = true;
                  UpdateCursorPositionEvent?.Invoke(this, EventArgs.Empty);
              });
          });

        private IMvxCommand _hideWordViewCommand;
        public IMvxCommand HideWordViewCommand => _hideWordViewCommand = _hideWordViewCommand ?? new MvxCommand(() =>
           {
               selectedWord = null;
               PolishValue = EnglishValue = string.Empty;

               HideKeyboardEvent?.Invoke(null, EventArgs.Empty);
               IsWordViewVisible = false;
           });

        private IMvxCommand _addWordCommand;
        public IMvxCommand AddWordCommand => _addWordCommand = _addWordCommand ?? new MvxCommand(() =>
            {
                ProcessIsBusy(() =>
                {
                    if (string.IsNullOrEmpty(PolishValue) || string.IsNullOrEmpty(EnglishValue))
                    {
                        ShowToast("Wypełnij wszystkie pola.");
                        return;
                    }

                    // Duplicates are found by comparing the trimmed pair, as it is stored, with
                    // diacritics removed. The word being edited is not compared with itself.
                    if (Words.Any(x => x != selectedWord && x.PolishValue.RemovePolishChars() == PolishValue.Trim().RemovePolishChars() && x.EnglishValue.RemovePolishChars() == EnglishValue.Trim().RemovePolishChars()))
                    {
                        ShowToast("Wprowadzone tłumaczenie zostało już dodane.");
                        return;
                    }

                    // With a word open in the editor, its values are replaced in place and it
                    // keeps its Id; otherwise a new word with a fresh Id is appended.
                    if (selectedWord != null)
                    {
                        selectedWord.PolishValue = PolishValue.Trim();
                        selectedWord.EnglishValue = EnglishValue.Trim();
                    }
                    else
                    {
                        Words.Add(new WordModel()
                        {
                            Id = Guid.NewGuid(),
                            PolishValue = PolishValue.Trim(),
                            EnglishValue = EnglishValue.Trim()
                        });
                    }

                    IsNoAddedItemsVisible = !Words.Any();
                    RefreshAdapterEvent?.Invoke(null, EventArgs.Empty);
                    HideWordViewCommand.Execute();
                    HasChanges = true;
                });
            });

        private IMvxAsyncCommand _saveCommand;
        public IMvxAsyncCommand SaveCommand => _saveCommand = _saveCommand ?? new MvxAsyncCommand(async () =>
        {
            await ProcessIsBusy(async () =>
            {
                // A tap before the load has finished waits for it; after a failed load there is
                // nothing to save.
                await Task.WhenAny(loadTask);
                // Awaiting through Task.WhenAny does not rethrow a faulted load's exception, so
                // the outcome is read here from IsCompletedSuccessfully instead.
                if (!loadTask.IsCompletedSuccessfully)
                    return;

                if (string.IsNullOrEmpty(Name))
                {
                    ShowToast("Wprowadź nazwę zestawu.");
                    return;
                }

                // At least five pairs are required: with four words the toast is shown and nothing
                // is saved.
                if (Words.Count < 5)
                {
                    ShowToast("Dodaj przynajmniej 5 tłumaczeń.");
                    return;
                }

                // Cleared first so that picking the placeholder removes a set from its previous
                // folder.
                _set.FolderId = null;
                if (SelectedFolder.Id != Guid.Empty)
                    _set.FolderId = SelectedFolder.Id;

                _set.Name = Name;
                _set.IsPrivate = IsPrivate;
                // CreatedDate is set to the current UTC time on every save, edits included.
                _set.CreatedDate = DateTime.UtcNow;
                _set.WordsCount = Words.Count;
                // The set's list is replaced with fresh entities built from the editor, each tied
                // to _set.Id. Existing words keep their Id, and words removed in the editor are
                // simply absent from the new list.
                _set.Words = Words.Select(x => new WordEntity()
                {
                    Id = x.Id,
                    EnglishValue = x.EnglishValue,
                    PolishValue = x.PolishValue,
                    SetId = _set.Id
                }).ToList();

                // Both branches flag the user for set sync and save the user only on success. A
                // failed call shows an error and returns, so the screen stays open.
                if (IsEdit)
                {
                    if (await _categoryService.UpdateSet(_set))
                    {
                        userService.User.NeedSyncSets = true;
                        userService.UpdateUser();
                        ShowToast("Zestaw został zapisany");
                    }
                    else
                    {
                        ShowToast("Błąd");
                        return;
                    }
                }
                else
                {
                    if (await _categoryService.AddSet(_set))
                    {
                        userService.User.NeedSyncSets = true;
                        userService.UpdateUser();
                        ShowToast("Zestaw został dodany");
                    }
                    else
                    {
                        ShowToast("Błąd");
                        return;
                    }
                }

                await NavigationService.Close(this);
            });
        });

        private string _name;       
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        private string _polishValue;
        public string PolishValue
        {
            get => _polishValue;
            set => SetProperty(ref _polishValue, value);
        }

        private string _englishValue;
        public string EnglishValue
        {
            get => _englishValue;
            set => SetProperty(ref _englishValue, value);
        }

        private bool _isPrivate;
        public bool IsPrivate
        {
            get => _isPrivate;
            set
            {
                SetProperty(ref _isPrivate, value);

                // After the change goes out, a user whose VIP has expired who makes the set private
                // gets the value put back to false. A VipExpiredDate in the past blocks private sets.
                if (value && userService.User.VipExpiredDate < DateTime.UtcNow)
                {
                    ShowToast("Tworzyć zestawy prywatne mogą tylko użytkownicy posiadający pakiet VIP.");
                    SetProperty(ref _isPrivate, false);
                }
            }
        }

        private bool _isWordViewVisible;
        public bool IsWordViewVisible
        {
            get => _isWordViewVisible;
            set => SetProperty(ref _isWordViewVisible, value);
        }

        private MvxObservableCollection<WordModel> _words;
        public MvxObservableCollection<WordModel> Words
        {
            get => _words;
            set => SetProperty(ref _words, value);
        }
    }
}
