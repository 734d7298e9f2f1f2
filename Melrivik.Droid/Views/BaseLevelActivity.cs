/*
 * Base screen for quiz levels, which plays answer sounds and reads words aloud with
 * text-to-speech. OnCreate stores the view model in a static field, clears the engine-ready flags,
 * subscribes to the next-question event and builds three sound players. Subclasses call SetPlTts
 * or SetEnTts to create a static engine, whose init listener sets its language and then raises the
 * matching ready flag. SpeakOut chooses an engine by locale, and PlaySound stops any speech before
 * starting an effect. Leaving asks for confirmation once a question has been passed, and OnDestroy
 * unsubscribes, shuts the engines down and releases the players.
 */
using System;
using System.Threading.Tasks;

using Android.OS;
using Android.Runtime;
using Android.Speech.Tts;
using Android.Views;
using Android.Media;

using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.Core.Content;

using CheeseBind;

using Java.Util;

using Melrivik.Core.ViewModels;

using MvvmCross.ViewModels;

using Melrivik.Core;
using static Melrivik.Data.Models.Enums;

namespace Melrivik.Droid.Views
{
    public abstract class BaseLevelActivity<T> : BaseActivity<T>, View.IOnTouchListener, IMenuItemOnMenuItemClickListener where T : class, IMvxViewModel
    {
        /// <summary>
        /// SpeakOut and the init listener test locales with ==, so callers pick the right engine by
        /// passing these same fields.
        /// </summary>
        public static readonly Locale _englishLocale = Locale.English;
        public static readonly Locale _polishLocale = new Locale("pl");

        /// <summary>
        /// Static fields of a generic class are separate for each closed type, so each level
        /// activity type has its own engines and flags. The flags go true only when the init
        /// listener succeeds, and subclasses poll them before speaking.
        /// </summary>
        public static bool isPlTtsInitialized = false;
        public static bool isEnTtsInitialized = false;
        public static TextToSpeech ttsPl;
        public static TextToSpeech ttsEn;
        /// <summary>
        /// Lets a subclass wait for its engine only before the first utterance.
        /// </summary>
        protected bool isFirstSpeakOut = true;

        private MediaPlayer correctSoundPlayer;
        private MediaPlayer incorrectSoundPlayer;
        private MediaPlayer beepSoundPlayer;

        /// <summary>
        /// Static so that the nested init listener, which holds no activity reference, can reach
        /// the popup and analytics services.
        /// </summary>
        public static BaseLevelViewModel BaseViewModel;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // The cast yields null when the view model is not a BaseLevelViewModel, and the
            // subscription below would then throw.
            BaseViewModel = ViewModel as BaseLevelViewModel;

            // The statics outlive any earlier instance, so the flags are cleared here before new
            // engines report in.
            isPlTtsInitialized = false;
            isEnTtsInitialized = false;
            BaseViewModel.SetNextQuestionEvent += SetNextQuestionEvent_Handler;
            SetAudio();
        }

        protected void SetPlTts()
        {
            // Engine startup is asynchronous, and the listener later reads ttsPl to set its
            // language.
            ttsPl = new TextToSpeech(this, new TextToSpeechInitListener(_polishLocale));
        }

        protected void SetEnTts()
        {
            ttsEn = new TextToSpeech(this, new TextToSpeechInitListener(_englishLocale));
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Once QuestionIndex is above 0, Home asks for confirmation. The confirm action calls
            // base.OnBackPressed, which skips this class's own check, so no second popup appears.
            // At index 0 the base handling runs.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                if (BaseViewModel.QuestionIndex > 0)
                {
                    BaseViewModel.ShowPopup("Informacja", "Jestes pewien że chcesz opuścić naukę? Postęp nie zostanie zapisany.", "Potwierdź", () => {
                        base.OnBackPressed();
                    }, "Anuluj", () => { }, true);

                    return true;
                }
            }

            return base.OnOptionsItemSelected(item);
        }

        public override void OnBackPressed()
        {
            if (BaseViewModel.QuestionIndex > 0)
            {
                BaseViewModel.ShowPopup("Informacja", "Jestes pewien że chcesz opuścić naukę? Postęp nie zostanie zapisany.", "Potwierdź", () => {
                    base.OnBackPressed();
                }, "Anuluj", () => { }, true);
            }
            else
            {
                base.OnBackPressed();
            }
        }

        protected override void OnDestroy()
        {
            // The handler is removed first, so no late next-question event reaches a destroyed
            // screen. Shutdown comes before Dispose for each engine.
            BaseViewModel.SetNextQuestionEvent -= SetNextQuestionEvent_Handler;

            ttsPl?.Shutdown();
            ttsEn?.Shutdown();
            ttsPl?.Dispose();
            ttsEn?.Dispose();

            correctSoundPlayer.Release();
            incorrectSoundPlayer.Release();
            beepSoundPlayer.Release();

            base.OnDestroy();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.toolbar_level, menu);

            var favoriteItem = menu.FindItem(Resource.Id.menuFavoriteToggle);
            favoriteItem.SetOnMenuItemClickListener(this);

            // The icon is orange when the set is a favourite and grey when it is not.
            int favoriteItemColorId = BaseViewModel.CheckIsFavorite(BaseViewModel.LevelResult.SetId) ? Resource.Color.primary_orange : Resource.Color.primary_grey;
            favoriteItem.Icon.SetTint(ContextCompat.GetColor(this, favoriteItemColorId));

            return base.OnCreateOptionsMenu(menu);
        }

        public bool OnMenuItemClick(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.menuFavoriteToggle)
            {
                // The update runs off the UI thread, and the method returns true at once, before
                // it finishes. The colour is read again after a successful update, and the tint is
                // posted back to the UI thread. A failed update leaves the icon unchanged.
                Task.Run(async () => {
                    bool success = await BaseViewModel.UpdateFavoriteState(BaseViewModel.LevelResult.SetId);

                    if (success)
                    {
                        int favoriteItemColorId = BaseViewModel.CheckIsFavorite(BaseViewModel.LevelResult.SetId) ? Resource.Color.primary_orange : Resource.Color.primary_grey;

                        RunOnUiThread(() => item.Icon.SetTint(ContextCompat.GetColor(this, favoriteItemColorId)));
                    }
                });

                return true;
            }

            return false;
        }

        /// <summary>
        /// Consumes every touch, so the progress list cannot be dragged and moves only by
        /// programmatic scrolling.
        /// </summary>
        public bool OnTouch(View v, MotionEvent e)
        {
            return true;
        }

        protected void SetProgressRecyclerView(MvvmCross.DroidX.RecyclerView.MvxRecyclerView recyclerView)
        {
            recyclerView.SetLayoutManager(new LinearLayoutManager(this, LinearLayoutManager.Horizontal, false));
            recyclerView.SetOnTouchListener(this);
        }

        protected void SpeakOut(Locale locale = null, string text = "", bool forceSpeak = false)
        {
            // Speech happens when sounds are on, when the level is a Listen level, or when
            // forceSpeak is true.
            bool _speak = SettingsService.IsSoundsEnabled || (ViewModel as BaseLevelViewModel)?.LevelResult.LearnType == LearnType.Listen;

            if (_speak || forceSpeak)
            {
                if (locale == null)
                {
                    // With no locale given, an opposite question is read in Polish, otherwise in
                    // English. An empty text falls back to the current Question.
                    locale = BaseViewModel.QuestionModel.IsOpposite ? BaseLevelActivity<T>._polishLocale : BaseLevelActivity<T>._englishLocale;
                }
                string _text = !string.IsNullOrEmpty(text) ? text : BaseViewModel.Question;

                // Polish goes to ttsPl only when that engine exists, and every other case uses
                // ttsEn. A Polish request with no Polish engine is therefore read by the English
                // engine. Flush drops any queued speech.
                if (locale == BaseLevelActivity<T>._polishLocale && ttsPl != null)
                {
                    ttsPl.Speak(_text, QueueMode.Flush, null, null);
                
                    return;
                }

                if (ttsEn != null)
                    ttsEn.Speak(_text, QueueMode.Flush, null, null);
            }
        }

        protected void PlaySound(SoundType soundType)
        {
            // Speech is stopped first so it does not overlap the sound effect.
            if (ttsPl != null && ttsPl.IsSpeaking)
            {
                ttsPl.Stop();
            }

            if (ttsEn != null && ttsEn.IsSpeaking)
            {
                ttsEn.Stop();
            }

            switch (soundType)
            {
                case SoundType.Correct:
                    this.correctSoundPlayer.Start();
                    break;
                case SoundType.Incorrect:
                    this.incorrectSoundPlayer.Start();
                    break;
                case SoundType.Beep:
                    this.beepSoundPlayer.Start();
                    break;
                default:
                    break;
            }
        }

        private void SetAudio()
        {
            this.correctSoundPlayer = MediaPlayer.Create(this, Resource.Raw.correct);
            // Volume is 0 when sounds are off, so PlaySound still starts the player but nothing is
            // heard. The setting is read only here, once per screen.
            this.correctSoundPlayer.SetVolume(SettingsService.IsSoundsEnabled ? 1 : 0, SettingsService.IsSoundsEnabled ? 1 : 0);

            this.incorrectSoundPlayer = MediaPlayer.Create(this, Resource.Raw.incorrect);
            this.incorrectSoundPlayer.SetVolume(SettingsService.IsSoundsEnabled ? 1 : 0, SettingsService.IsSoundsEnabled ? 1 : 0);

            this.beepSoundPlayer = MediaPlayer.Create(this, Resource.Raw.beep);
            this.beepSoundPlayer.SetVolume(SettingsService.IsSoundsEnabled ? 1 : 0, SettingsService.IsSoundsEnabled ? 1 : 0);

            AudioAttributes audioAttributes = new AudioAttributes.Builder()
                .SetUsage(AudioUsageKind.Media)
                .SetContentType(AudioContentType.Sonification)
                .Build();

            correctSoundPlayer.SetAudioAttributes(audioAttributes);
            incorrectSoundPlayer.SetAudioAttributes(audioAttributes);
            beepSoundPlayer.SetAudioAttributes(audioAttributes);
        }

        private void SetNextQuestionEvent_Handler(object sender, EventArgs e)
        {
            SetNextQuestion();
        }

        /// <summary>
        /// Empty by default. Subclasses override it to load and present the next question.
        /// </summary>
        protected virtual void SetNextQuestion()
        {
        }

        private class TextToSpeechInitListener : Java.Lang.Object, TextToSpeech.IOnInitListener
        {
            private bool missingLocaleShown = false;
            private readonly Locale _locale;

            public TextToSpeechInitListener(Locale locale)
            {
                _locale = locale;
            }

            /// <summary>
            /// After a successful startup, the engine for this locale gets its language. Missing or
            /// unsupported voice data shows a popup at most once per listener. The ready flag is
            /// raised even then, so waiting code continues. A failed startup only logs an error and
            /// leaves the flag false.
            /// </summary>
            public void OnInit([GeneratedEnum] OperationResult status)
            {
                if (status == OperationResult.Success)
                {
                    LanguageAvailableResult result;

                    if (_locale == BaseLevelActivity<T>._polishLocale)
                    {
                        result = ttsPl.SetLanguage(_locale);
                    }
                    else
                    {
                        result = ttsEn.SetLanguage(_locale);
                    }

                    if (result == LanguageAvailableResult.MissingData || result == LanguageAvailableResult.NotSupported)
                    {
                        if (!missingLocaleShown)
                        {
                            missingLocaleShown = true;

                            BaseViewModel.popupService.ShowPopup("Informacja",
                                $"Brak zainstalowanego lektora ({_locale.DisplayName}) na urządzeniu, aby dowiedzieć się więcej przejdź do ustawień aplikacji.",
                                "Zamknij", () => { }, null, null, true);
                        }
                    }

                    if (_locale == BaseLevelActivity<T>._polishLocale)
                    {
                        isPlTtsInitialized = true;
                    }
                    else
                    {
                        isEnTtsInitialized = true;
                    }

                    return;
                }

                BaseViewModel.analyticsService.LogError(new Exception("TextToSpeech initilization Failed!"));
            }
        }
    }
}
