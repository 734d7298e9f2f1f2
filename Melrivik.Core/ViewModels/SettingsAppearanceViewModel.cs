/*
 * Edits the user's character appearance on a settings screen and keeps a live preview in the
 * inherited part properties. ViewCreated loads the saved appearance, seeds the sex choice and
 * subscribes to UpdateAppearanceMessage. Each part command marks HasChanges and navigates to
 * SettingsAppearanceItemsViewModel with a JSON payload holding the part type and current value,
 * plus a color for head, beard and clothes. The picked item comes back through the message, which
 * writes it into both CharacterAppearanceModel and the preview property and then redraws.
 * SetRandomAppearance fills every part at random, with a daily limit for non-VIP users.
 * SaveChangesCommand copies the preview into the model and raises SaveChangesEvent.
 */
using Melrivik.Data.Models;
using Melrivik.Data.Models.ViewModels;
using static Melrivik.Data.Models.Enums;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Melrivik.Core.ViewModels
{
	public class SettingsAppearanceViewModel : BaseAppearanceViewModel
	{
		/// <summary>
		/// One generator is shared by every draw in SetRandomAppearance and UpdateVisibility;
		/// Next(n) returns an index from 0 to n-1.
		/// </summary>
		private readonly Random _random = new Random();

		/// <summary>
		/// Radio options built from the user's sex; the popup marks one as selected, and SelectSex
		/// reads that mark back.
		/// </summary>
		private List<RadioModel> sexOptions;
		/// <summary>
		/// Starts as the user's stored sex and can be changed through SelectSex; it filters heads
		/// and decides whether a random beard may be drawn.
		/// </summary>
		private Sex selectedSex;

		/// <summary>
		/// Held so ViewDestroy can unsubscribe; the subscription uses MvxReference.Strong, so the
		/// messenger keeps the handler alive until it is removed.
		/// </summary>
		private MvxSubscriptionToken updateAppearanceToken;

		public EventHandler SaveChangesEvent { get; set; }

		public bool IsBeardVisible { get; set; }
		public bool IsGlassesVisible { get; set; }
		/// <summary>
		/// Set to true by the sex pick, a random draw and each part command. It is set when the
		/// picker opens, even if nothing is chosen there.
		/// </summary>
		public bool HasChanges { get; set; }

		public string ImageFolder
		{
			get { return helperService.ImageFolder; }
		}

		public SettingsAppearanceViewModel(ILoggerFactory logProvider, IMvxNavigationService navigationService) : base(logProvider, navigationService)
		{
		}

		public override void ViewCreated()
		{
			base.ViewCreated();

			// The appearance must be loaded before UpdateVisibility runs, because visibility is
			// decided from the current Head.
			SetAppearance(userService.User.Appearance);
			// This runs without the random flag, so a saved beard or saved glasses that the loaded
			// head hides is cleared to "none".
			UpdateVisibility();

			selectedSex = userService.User.Sex;
			sexOptions = Common.GetDefaultSex(userService.User.Sex);

			// Each case writes the model and the preview property together, so an item picked on
			// the items screen reaches CharacterAppearanceModel before SaveChangesCommand runs.
			updateAppearanceToken = messenger.Subscribe<UpdateAppearanceMessage>((message) =>
			{
				switch (message.AppearanceType)
				{
					case AppearanceType.Background:
						{
							CharacterAppearanceModel.BackgroundValue = message.Value;

							Background = message.Value;
							break;
						}

					case AppearanceType.Skin:
						{
							CharacterAppearanceModel.SkinValue = message.Value;

							Skin = message.Value;

							// The skin color comes from the skin value rather than from the
							// message, so it always matches the new skin.
							SkinColor = Helpers.GetSkinColor(Skin);
							break;
						}

					case AppearanceType.Head:
						{
							CharacterAppearanceModel.HeadValue = message.Value;
							CharacterAppearanceModel.HeadColor = message.Color;

							Head = message.Value;
							HeadColor = message.Color;

							// A new head can hide beard or glasses, so visibility is recomputed;
							// without the random flag a hidden beard or glasses is reset to "none".
							UpdateVisibility();
							break;
						}

					case AppearanceType.Clothes:
						{
							CharacterAppearanceModel.ClothesValue = message.Value;
							CharacterAppearanceModel.ClothesColor = message.Color;

							Clothes = message.Value;
							ClothesColor = message.Color;
							break;
						}

					case AppearanceType.Glasses:
						{
							CharacterAppearanceModel.GlassesValue = message.Value;

							Glasses = message.Value;
							break;
						}

					case AppearanceType.Eye:
						{
							CharacterAppearanceModel.EyeValue = message.Value;

							Eye = message.Value;
							break;
						}

					case AppearanceType.Eyebrows:
						{
							CharacterAppearanceModel.EyebrowValue = message.Value;

							Eyebrow = message.Value;
							break;
						}

					case AppearanceType.Mouth:
						{
							CharacterAppearanceModel.MouthValue = message.Value;

							Mouth = message.Value;
							break;
						}

					case AppearanceType.Beard:
						{
							CharacterAppearanceModel.BeardValue = message.Value;
							CharacterAppearanceModel.BeardColor = message.Color;

							Beard = message.Value;
							BeardColor = message.Color;

							break;
						}
				}

				// This runs after every message, including a type with no matching case, so the
				// preview is always redrawn.
				RefreshImages();
			}, MvxReference.Strong);
		}

		public override void ViewDestroy(bool viewFinishing = true)
		{
			// Unsubscribing before the base teardown stops the strong subscription from keeping
			// this view model alive.
			messenger.Unsubscribe<UpdateAppearanceMessage>(updateAppearanceToken);

			base.ViewDestroy(viewFinishing);
		}

		public async Task SelectSex()
		{
			await ProcessIsBusy(() =>
			{
				popupService.ShowRadioGroupPopup("Wybierz płeć", sexOptions, () =>
				{
					// The popup has already marked the chosen option, and its Value is cast to
					// Sex. The empty cancel callback leaves selectedSex and HasChanges unchanged.
					selectedSex = (Sex)sexOptions.FirstOrDefault(x => x.IsSelected).Value;
					HasChanges = true;
				},
				() =>
				{
				});
			});
		}

		public void SetRandomAppearance()
		{
			// The limit applies only when VipExpiredDate is already in the past. Users with an
			// active VIP date skip straight to the draw.
			if (userService.User.VipExpiredDate < DateTime.UtcNow)
			{
				int randomCount = SettingsService.RandomAppearanceCount;

				// The last-use date is compared with the start of today in UTC. Example: last used
				// yesterday with 0 uses left, so the count resets to 10, the toast shows 9 and 9
				// is stored.
				if (SettingsService.LastRandomAppearanceDate < DateTime.Today.ToUniversalTime())
				{
					SettingsService.RandomAppearanceCount = randomCount = 10;
				}

				if (randomCount > 0)
				{
					// The date is stamped on each use, so the reset to 10 does not happen again
					// the same day.
					SettingsService.LastRandomAppearanceDate = DateTime.UtcNow;

					ShowToast($"Pozostało {--randomCount} użyć.", false, true);
					SettingsService.RandomAppearanceCount = randomCount;
				}
				else
				{
					// When no uses are left, the method returns before any part is drawn, and
					// HasChanges is not set.
					ShowPopup("Informacja", "Wyczerpałeś dzienny limit. Spróbuj ponownie jutro lub wykup pakiet VIP.", "Rozumiem", () =>
					{
					});

					return;
				}
			}

			// Skin is drawn from the full Common.Skins list. Every other part is drawn only from
			// the items the user has unlocked.
			Skin = Common.Skins[_random.Next(Common.Skins.Count)].Value;
			SkinColor = Helpers.GetSkinColor(Skin);

			var eyes = Common.GetAppearanceModels(AppearanceType.Eye, userService.User.GetUnlockedItems(AppearanceType.Eye));
			Eye = eyes[_random.Next(eyes.Count)].Value;

			var eyebrows = Common.GetAppearanceModels(AppearanceType.Eyebrows, userService.User.GetUnlockedItems(AppearanceType.Eyebrows));
			Eyebrow = eyebrows[_random.Next(eyebrows.Count)].Value;

			var mouths = Common.GetAppearanceModels(AppearanceType.Mouth, userService.User.GetUnlockedItems(AppearanceType.Mouth));
			Mouth = mouths[_random.Next(mouths.Count)].Value;

			var backgrounds = Common.GetAppearanceModels(AppearanceType.Background, userService.User.GetUnlockedItems(AppearanceType.Background));
			Background = backgrounds[_random.Next(backgrounds.Count)].Value;

			var heads = Common.GetAppearanceModels(AppearanceType.Head, userService.User.GetUnlockedItems(AppearanceType.Head));

			// Sex.Unknown means no filter; otherwise only heads for the chosen sex stay, and an
			// empty result makes Next(0) return 0 and the index throw.
			if (selectedSex != Sex.Unknown)
			{
				heads = heads.Where(x => x.RequiredSex == selectedSex).ToList();
			}

			Head = heads[_random.Next(heads.Count)].Value;
			// Head and clothes colors are drawn from DefaultColors, not from the unlocked items.
			HeadColor = Common.DefaultColors[_random.Next(Common.DefaultColors.Count)].Value;

			var clothes = Common.GetAppearanceModels(AppearanceType.Clothes, userService.User.GetUnlockedItems(AppearanceType.Clothes));
			Clothes = clothes[_random.Next(clothes.Count)].Value;
			ClothesColor = Common.DefaultColors[_random.Next(Common.DefaultColors.Count)].Value;

			// Must run after Head is set because beard and glasses availability depends on the new
			// head, and before the preview refresh, which shows the beard and glasses drawn here.
			UpdateVisibility(true);
			RefreshImages();

			// Random values are set only on the preview properties, so SaveChangesCommand is
			// needed to move them into the model.
			HasChanges = true;
		}

		/// <summary>
		/// Recomputes beard and glasses from the current Head; outside a random draw each one is
		/// kept while the head shows it and cleared to "none" when it hides it.
		/// </summary>
		private void UpdateVisibility(bool isRandom = false)
		{
			// A head whose key is listed in DisabledBeardsForHeadKey hides the beard.
			IsBeardVisible = !Common.DisabledBeardsForHeadKey.Contains(Head);
			// These are auto-properties with no notification of their own, so the change is raised
			// by hand.
			RaisePropertyChanged(nameof(IsBeardVisible));

			// Random draws never give a beard for Female; Unknown and Male may get one.
			if (IsBeardVisible && isRandom && selectedSex != Sex.Female)
			{
				var beards = Common.GetAppearanceModels(AppearanceType.Beard, userService.User.GetUnlockedItems(AppearanceType.Beard));

				Beard = beards[_random.Next(beards.Count)].Value;
				BeardColor = Common.BeardColors[_random.Next(Common.BeardColors.Count)].Value;
			}
			else if (!IsBeardVisible || isRandom)
			{
				// This branch is reached when the head hides the beard, or on a random draw for
				// Female. In both cases the beard color is cleared as well.
				Beard = "none";
				BeardColor = string.Empty;
			}

			IsGlassesVisible = !Common.DisabledGlassesForHeadKey.Contains(Head);
			RaisePropertyChanged(nameof(IsGlassesVisible));

			// Unlike the beard, glasses are drawn for any sex. Outside a random draw, visible
			// glasses are left exactly as they were.
			if (IsGlassesVisible && isRandom)
			{
				var glasses = Common.GetAppearanceModels(AppearanceType.Glasses, userService.User.GetUnlockedItems(AppearanceType.Glasses));

				Glasses = glasses[_random.Next(glasses.Count)].Value;
			}
			else if (!IsGlassesVisible)
			{
				Glasses = "none";
			}
		}

		private IMvxAsyncCommand _skinAppearancesCommand;
		/// <summary>
		/// HasChanges is set before navigating. The picker returns its choice through
		/// UpdateAppearanceMessage, not as a navigation result.
		/// </summary>
		public IMvxAsyncCommand SkinAppearancesCommand => _skinAppearancesCommand ?? (_skinAppearancesCommand = new MvxAsyncCommand(async () =>
		{
			HasChanges = true;

			await ProcessIsBusy(async () =>
			{
				await NavigationService.Navigate<SettingsAppearanceItemsViewModel, string>(JsonConvert.SerializeObject(new
				{
					Type = AppearanceType.Skin,
					Value = Skin
				}));
			});
		}));

		private IMvxAsyncCommand _beardAppearancesCommand;
		/// <summary>
		/// The beard payload also carries BeardColor, so the picker can show the current color.
		/// </summary>
		public IMvxAsyncCommand BeardAppearancesCommand => _beardAppearancesCommand ?? (_beardAppearancesCommand = new MvxAsyncCommand(async () =>
		{
			HasChanges = true;

			await ProcessIsBusy(async () =>
			{
				await NavigationService.Navigate<SettingsAppearanceItemsViewModel, string>(JsonConvert.SerializeObject(new
				{
					Type = AppearanceType.Beard,
					Value = Beard,
					Color = BeardColor
				}));
			});
		}));

		private IMvxAsyncCommand _eyeAppearancesCommand;
		public IMvxAsyncCommand EyeAppearancesCommand => _eyeAppearancesCommand ?? (_eyeAppearancesCommand = new MvxAsyncCommand(async () =>
		{
			HasChanges = true;

			await ProcessIsBusy(async () =>
			{
				await NavigationService.Navigate<SettingsAppearanceItemsViewModel, string>(JsonConvert.SerializeObject(new
				{
					Type = AppearanceType.Eye,
					Value = Eye
				}));
			});
		}));

		private IMvxAsyncCommand _eyebrowAppearancesCommand;
		public IMvxAsyncCommand EyebrowAppearancesCommand => _eyebrowAppearancesCommand ?? (_eyebrowAppearancesCommand = new MvxAsyncCommand(async () =>
		{
			HasChanges = true;

			await ProcessIsBusy(async () =>
			{
				await NavigationService.Navigate<SettingsAppearanceItemsViewModel, string>(JsonConvert.SerializeObject(new
				{
					Type = AppearanceType.Eyebrows,
					Value = Eyebrow
				}));
			});
		}));

		private IMvxAsyncCommand _mouthAppearancesCommand;
		public IMvxAsyncCommand MouthAppearancesCommand => _mouthAppearancesCommand ?? (_mouthAppearancesCommand = new MvxAsyncCommand(async () =>
		{
			HasChanges = true;

			await ProcessIsBusy(async () =>
			{
				await NavigationService.Navigate<SettingsAppearanceItemsViewModel, string>(JsonConvert.SerializeObject(new
				{
					Type = AppearanceType.Mouth,
					Value = Mouth
				}));
			});
		}));

		private IMvxAsyncCommand _backgroundAppearancesCommand;
		public IMvxAsyncCommand BackgroundAppearancesCommand => _backgroundAppearancesCommand ?? (_backgroundAppearancesCommand = new MvxAsyncCommand(async () =>
		{
			HasChanges = true;

			await ProcessIsBusy(async () =>
			{
				await NavigationService.Navigate<SettingsAppearanceItemsViewModel, string>(JsonConvert.SerializeObject(new
				{
					Type = AppearanceType.Background,
					Value = Background
				}));
			});
		}));

		private IMvxAsyncCommand _headAppearancesCommand;
		/// <summary>
		/// The head payload carries HeadColor; a new head arriving by message triggers a visibility
		/// check.
		/// </summary>
		public IMvxAsyncCommand HeadAppearancesCommand => _headAppearancesCommand ?? (_headAppearancesCommand = new MvxAsyncCommand(async () =>
		{
			HasChanges = true;

			await ProcessIsBusy(async () =>
			{
				await NavigationService.Navigate<SettingsAppearanceItemsViewModel, string>(JsonConvert.SerializeObject(new
				{
					Type = AppearanceType.Head,
					Value = Head,
					Color = HeadColor
				}));
			});
		}));

		private IMvxAsyncCommand _clothesAppearancesCommand;
		/// <summary>
		/// Clothes also carry their color in the payload.
		/// </summary>
		public IMvxAsyncCommand ClothesAppearancesCommand => _clothesAppearancesCommand ?? (_clothesAppearancesCommand = new MvxAsyncCommand(async () =>
		{
			HasChanges = true;

			await ProcessIsBusy(async () =>
			{
				await NavigationService.Navigate<SettingsAppearanceItemsViewModel, string>(JsonConvert.SerializeObject(new
				{
					Type = AppearanceType.Clothes,
					Value = Clothes,
					Color = ClothesColor
				}));
			});
		}));

		private IMvxAsyncCommand _glassesAppearancesCommand;
		public IMvxAsyncCommand GlassesAppearancesCommand => _glassesAppearancesCommand ?? (_glassesAppearancesCommand = new MvxAsyncCommand(async () =>
		{
			HasChanges = true;

			await ProcessIsBusy(async () =>
			{
				await NavigationService.Navigate<SettingsAppearanceItemsViewModel, string>(JsonConvert.SerializeObject(new
				{
					Type = AppearanceType.Glasses,
					Value = Glasses
				}));
			});
		}));

		private IMvxAsyncCommand _saveChangesCommand;
		public IMvxAsyncCommand SaveChangesCommand => _saveChangesCommand ?? (_saveChangesCommand = new MvxAsyncCommand(async () =>
		{
			// Every preview value is copied, including values from random draws that never reached
			// CharacterAppearanceModel. SkinColor is not copied because it is derived from Skin.
			await ProcessIsBusy(() =>
			{
				CharacterAppearanceModel.SkinValue = Skin;

				CharacterAppearanceModel.BeardValue = Beard;
				CharacterAppearanceModel.BeardColor = BeardColor;

				CharacterAppearanceModel.EyeValue = Eye;
				CharacterAppearanceModel.EyebrowValue = Eyebrow;
				CharacterAppearanceModel.MouthValue = Mouth;
				CharacterAppearanceModel.BackgroundValue = Background;

				CharacterAppearanceModel.HeadValue = Head;
				CharacterAppearanceModel.HeadColor = HeadColor;

				CharacterAppearanceModel.ClothesValue = Clothes;
				CharacterAppearanceModel.ClothesColor = ClothesColor;

				CharacterAppearanceModel.GlassesValue = Glasses;

				// The event is raised only after all fields are copied, so handlers see the
				// complete model.
				SaveChangesEvent?.Invoke(this, EventArgs.Empty);
			});
		}));
    }
}
