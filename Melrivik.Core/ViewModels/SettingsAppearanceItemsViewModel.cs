/*
 * Lets the user pick one unlocked appearance item of a single type, plus a color for some types,
 * and broadcasts every choice as an UpdateAppearanceMessage. Prepare parses a JSON navigation
 * parameter into the type, the current value and the color, and decides whether colors apply.
 * ViewAppeared relies on those fields to build the item list, flag the current item and load the
 * palette, so Prepare must run first. Picking an item through the command and assigning
 * SelectedColor both publish the message.
 */
using Melrivik.Core.Services;
using Melrivik.Data.Models;
using static Melrivik.Data.Models.Enums;
using Melrivik.Data.Models.ViewModels;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Melrivik.Core.ViewModels
{
    public class SettingsAppearanceItemsViewModel : BaseViewModel, IMvxViewModel<string>
    {
        AppearanceType appearanceType;
        string value;
        string color;

        public Data.Models.ViewModels.AppearanceModel SelectedAppearance { get; set; }
        public MvxObservableCollection<Data.Models.ViewModels.AppearanceColorModel> Colors { get; set; }

        public MvxObservableCollection<Data.Models.ViewModels.AppearanceModel> Appearances { get; set; }

        public bool IsColorChangeVisible { get; set; }

        IMvxAsyncCommand<AppearanceModel> _selectAppearanceCommand;

        public string ImageFolder => helperService.ImageFolder;

        public SettingsAppearanceItemsViewModel(ILoggerFactory logProvider, IMvxNavigationService navigationService)
            : base(logProvider, navigationService)
        {
        }

        public void Prepare(string parameter)
        {
            var parsedObject = JsonConvert.DeserializeObject<JObject>(parameter);
            // "Type" and "Value" are required keys and throw when absent; "Color" is
            // optional and becomes null.
            appearanceType = parsedObject["Type"].ToObject<AppearanceType>();
            color = parsedObject["Color"]?.ToObject<string>();
            value = parsedObject["Value"].ToObject<string>();

            // Only Beard, Skin and Head offer a color palette; every other type hides it.
            IsColorChangeVisible = (appearanceType == AppearanceType.Beard || appearanceType == AppearanceType.Skin || appearanceType == AppearanceType.Head);
            RaisePropertyChanged(() => IsColorChangeVisible);
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            var unlockedAppearance = JsonConvert.DeserializeObject<CharacterAppearanceModel>(userService.User.Appearance);

            Appearances = new MvxObservableCollection<AppearanceModel>(
                Common.GetAppearanceModels(appearanceType, userService.User.GetUnlockedItems(appearanceType)));

            // Every item gets the shared image folder and a cleared flag, so after the next steps
            // exactly one item is flagged.
            for (int i = 0; i < Appearances.Count; i++)
            {
                Appearances[i].ImageFolder = helperService.ImageFolder;
                Appearances[i].IsSelected = false;
            }
            
            // The value "none" selects the first item; any other value is matched by Value, and a
            // value matching no item leaves the selection null, which the next line then
            // dereferences.
            SelectedAppearance = value == "none" ? Appearances.First() :
                Appearances.FirstOrDefault(x => x.Value == value);

            Appearances.FirstOrDefault(x => x == SelectedAppearance).IsSelected = true;

            RaisePropertyChanged(() => Appearances);

            if (IsColorChangeVisible)
            {
                // Beard uses its own palette; Skin and Head share the default one.
                Colors = new MvxObservableCollection<AppearanceColorModel>(
                    appearanceType == AppearanceType.Beard ?
                    Common.BeardColors :
                    Common.DefaultColors
                    );

                RaisePropertyChanged(() => Colors);

                // This goes through the setter, so it publishes a message right away with the
                // current appearance. SelectedAppearance must already be set, and a missing color
                // gives a null selection.
                SelectedColor = Colors.FirstOrDefault(x => x.Value == color);
            }

        }

        public IMvxAsyncCommand<AppearanceModel> SelectAppearanceCommand
        {
            get
            {
                return _selectAppearanceCommand
                    ?? (_selectAppearanceCommand = new MvxAsyncCommand<AppearanceModel>(async appearance =>
                    {
                        await ProcessIsBusy(async () =>
                        {
                            loaderService.ShowLoader("Przetwarzanie danych...");
                            // The loader stays visible for at least half a second before the
                            // update.
                            await Task.Delay(500);

                            // The old item's flag is cleared before the new item is flagged.
                            Appearances.FirstOrDefault(x => x == SelectedAppearance).IsSelected = false;

                            // The item is looked up by Value, so the selection is always an
                            // instance held in Appearances.
                            SelectedAppearance = Appearances.FirstOrDefault(x => x.Value == appearance.Value);
                            Appearances.FirstOrDefault(x => x == SelectedAppearance).IsSelected = true;

                            RaisePropertyChanged(() => Appearances);

                            // The color value is null when no color is selected.
                            messenger.Publish(new UpdateAppearanceMessage(this, SelectedAppearance.AppearanceType, SelectedAppearance.Value, SelectedColor?.Value));
                            loaderService.HideLoader();
                        });
                    }));
            }
        }

        AppearanceColorModel _selectedColor;

        public AppearanceColorModel SelectedColor
        {
            get { return _selectedColor; }
            set
            {
                // SetProperty's result is ignored, so assigning the same color still publishes a
                // message on the next line.
                SetProperty(ref _selectedColor, value);
                messenger.Publish(new UpdateAppearanceMessage(this, SelectedAppearance.AppearanceType, SelectedAppearance.Value, SelectedColor?.Value));
            }
        }

    }
}
