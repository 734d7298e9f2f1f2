/*
 * Shows a month calendar of level results and lists the results of the tapped day in a recycler
 * view. All state is static and shared with the nested classes: the selected date, the calendar
 * view, the two header texts and resultsPerDay, which holds one month of results keyed only by day
 * number. OnCreate loads that month and sets up the calendar. DayBinder draws each cell with a dot
 * per learn type, a tap in DayViewContainer changes the selection and fills the list, and
 * MonthScrollListener reloads resultsPerDay for each month scrolled to. Because keys are day
 * numbers only, resultsPerDay must always hold the month being drawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using Melrivik.Core;
using Melrivik.Core.ViewModels;
using Melrivik.Data.Models.Entities;
using static Melrivik.Data.Models.Enums;
using Melrivik.Data.Models.ViewModels;
using CheeseBind;
using Com.Kizitonwose.Calendarview;
using Com.Kizitonwose.Calendarview.Model;
using Com.Kizitonwose.Calendarview.UI;
using Google.Android.Material.AppBar;
using Java.Lang;
using Kotlin;
using Kotlin.Jvm.Functions;
using MvvmCross.DroidX.RecyclerView;
using Plugin.CurrentActivity;
using Xamarin.Essentials;
using Java.Util;
using Org.Threeten.BP;
using Org.Threeten.BP.Format;
using static Melrivik.Core.Helpers;
using CalendarView = Com.Kizitonwose.Calendarview.CalendarView;
using DayOfWeek = Org.Threeten.BP.DayOfWeek;
using SearchView = AndroidX.AppCompat.Widget.SearchView;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Melrivik.Droid.Views
{
    [Android.App.Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class StatisticsCalendarActivity : BaseActivity<StatisticsCalendarViewModel>
    {
        [BindView(Resource.Id.toolbar)]
        private Toolbar toolbar;

        [BindView(Resource.Id.recyclerView)]
        private MvxRecyclerView recyclerView;

        [BindView(Resource.Id.appBarLayout)]
        private AppBarLayout appBarLayout;

        /// <summary>
        /// Static so the nested DayViewContainer and MonthScrollListener can update the header;
        /// assigned in OnCreate from views inside appBarLayout.
        /// </summary>
        public static TextView exOneYearText;
        public static TextView exOneMonthText;
        /// <summary>
        /// Fixed when the class is first used, so it stays at that date until the process restarts,
        /// even across later activity instances.
        /// </summary>
        private static LocalDate today = LocalDate.Now();
        private static DateTimeFormatter dayMonthTitleFormatter = DateTimeFormatter.OfPattern("d MMMM");
        /// <summary>
        /// Yields the month number, for example "3"; ToMonthName then turns it into the name shown
        /// for months without the selection.
        /// </summary>
        private static DateTimeFormatter monthTitleFormatter = DateTimeFormatter.OfPattern("M");
        private static CalendarView calendarView;
        private static LocalDate selectedDate;
        /// <summary>
        /// Day of month (1 to 31) to the results dated that day, for one month only; for example
        /// key 5 lists every result from the 5th. Lists are created with their first element, so a
        /// present key never has an empty list.
        /// </summary>
        private static Dictionary<int, List<LevelResultStatisticModel>> resultsPerDay = new Dictionary<int, List<LevelResultStatisticModel>>();

        /// <summary>
        /// Both resolve to color resource ids, not colors, and depend on night mode; they must go
        /// through ContextCompat.GetColor before use.
        /// </summary>
        public static int PrimaryTextColor => SettingsService.IsNightMode ? Resource.Color.dark_text_primary : Resource.Color.light_text_primary;
        public static int SecondaryTextColor => SettingsService.IsNightMode ? Resource.Color.dark_text_secondary : Resource.Color.light_light_text;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.activity_statistics_calendar);

            SetToolbar(toolbar);
            OptimizeRecyclerView(recyclerView);

            exOneYearText = appBarLayout.FindViewById<AppCompatTextView>(Resource.Id.exOneYearText);
            exOneMonthText = appBarLayout.FindViewById<AppCompatTextView>(Resource.Id.exOneMonthText);
            // Each new activity starts with today selected, so the first load covers the current
            // month.
            selectedDate = today;

            // Results are awaited before the calendar is set up, so the first bind of each cell
            // already sees resultsPerDay and draws its dots.
            RunOnUiThread(async () =>
            {
                await SetLevelResults();

                calendarView = FindViewById<CalendarView>(Resource.Id.calendarView);

                var currentMonth = YearMonth.Now();
                // The view model's start date limits scrolling: the calendar runs from that month
                // up to the current month.
                var startDate = await ViewModel.GetStartDate();
                var startMonth = YearMonth.Of(startDate.Year, startDate.Month);
                // Takes the first value in DayOfWeek's declaration order, which is Monday in
                // ThreeTen, as the first column.
                var firstDayOfWeek = DayOfWeek.Values().First();

                calendarView.Setup(startMonth, currentMonth, firstDayOfWeek);
                calendarView.DayBinder = new DayBinder(this);
                calendarView.MonthScrollListener = new MonthScrollListener(this);
                calendarView.ScrollToMonth(currentMonth);
                // Redraws the selected cell so its highlight appears after the scroll.
                calendarView.NotifyDateChanged(selectedDate);
            });
        }

        /// <summary>
        /// Holder for one day cell. The calendar creates it through DayBinder.Create and sets its
        /// day field in each Bind, so OnClick acts on whatever day the cell currently shows.
        /// </summary>
        public class DayViewContainer : ViewContainer, View.IOnClickListener
        {
            private readonly StatisticsCalendarActivity _activity;

            public CalendarDay day;
            public TextView textView;
            public View blueDotView;
            public View redDotView;
            public View greenDotView;
            public View orangeDotView;

            public DayViewContainer(View view, StatisticsCalendarActivity activity) : base(view)
            {
                _activity = activity;

                textView = view.FindViewById<TextView>(Resource.Id.calendarDayText);
                blueDotView = view.FindViewById<View>(Resource.Id.calendarBlueDotView);
                redDotView = view.FindViewById<View>(Resource.Id.calendarRedDotView);
                greenDotView = view.FindViewById<View>(Resource.Id.calendarGreenDotView);
                orangeDotView = view.FindViewById<View>(Resource.Id.calendarOrangeDotView);

                view.SetOnClickListener(this);
            }

            public void OnClick(View v)
            {
                // Taps on days outside the month and on the selected day are ignored. Example:
                // with the 5th selected, tapping the 12th sets selectedDate to the 12th, fills the
                // list from resultsPerDay[12], then redraws the 12th as selected and the 5th as
                // plain.
                if (day.Owner == DayOwner.ThisMonth && !selectedDate.Equals(day.Date))
                {
                    var oldDate = selectedDate;
                    // selectedDate is changed before the notify calls, because Bind picks the
                    // highlight by comparing each cell against it.
                    selectedDate = day.Date;

                    _activity.SetStatistics(day.Day);

                    calendarView.NotifyDayChanged(day);
                    calendarView.NotifyDateChanged(oldDate);

                    exOneMonthText.Text = dayMonthTitleFormatter.Format(selectedDate);
                }
            }
        }

        private class DayBinder : Java.Lang.Object, IDayBinder
        {
            private readonly StatisticsCalendarActivity _activity;

            public DayBinder(StatisticsCalendarActivity activity)
            {
                _activity = activity;
            }

            /// <summary>
            /// Called for every visible cell, including days of neighbouring months, which get the
            /// secondary color, no background and no dots. In-month cells are styled as selected,
            /// else as today, else plain; today is matched by the date's text form.
            /// </summary>
            public void Bind(Java.Lang.Object container, CalendarDay day)
            {
                if (container is DayViewContainer dayViewContainer)
                {
                    dayViewContainer.day = day;
                    var textView = dayViewContainer.textView;
                    textView.Text = day.Date.DayOfMonth.ToString();

                    if (day.Owner == DayOwner.ThisMonth)
                    {
                        SetDots(dayViewContainer, day);

                        if (selectedDate.Equals(day.Date))
                        {
                            textView.SetTextColor(ColorStateList.ValueOf(new Color(AndroidX.Core.Content.ContextCompat.GetColor(CrossCurrentActivity.Current.Activity, PrimaryTextColor))));
                            textView.SetBackgroundResource(Resource.Drawable.calendar_selected_day_bg);
                        }
                        else if (today.ToString() == day.Date.ToString())
                        {
                            textView.SetTextColor(ColorStateList.ValueOf(new Color(AndroidX.Core.Content.ContextCompat.GetColor(CrossCurrentActivity.Current.Activity, Resource.Color.dark_text_primary))));
                            textView.SetBackgroundResource(Resource.Drawable.calendar_today_day_bg);
                        }
                        else
                        {
                            textView.SetTextColor(ColorStateList.ValueOf(new Color(AndroidX.Core.Content.ContextCompat.GetColor(CrossCurrentActivity.Current.Activity, PrimaryTextColor))));
                            textView.Background = null;
                        }
                    }
                    else
                    {
                        textView.SetTextColor(ColorStateList.ValueOf(new Color(AndroidX.Core.Content.ContextCompat.GetColor(CrossCurrentActivity.Current.Activity, SecondaryTextColor))));
                        textView.Background = null;

                        ClearDots(dayViewContainer);
                    }
                }
            }

            /// <summary>
            /// Shows one dot per learn type found in the day's results: blue for Quiz, red for
            /// Listen, green for Write and orange for Speech. Since lookup is by day number, the
            /// dots follow whichever month SetLevelResults last loaded.
            /// </summary>
            private void SetDots(DayViewContainer dayViewContainer, CalendarDay day)
            {
                if (resultsPerDay.ContainsKey(day.Day) && resultsPerDay[day.Day].Any())
                {
                    var results = resultsPerDay[day.Day];

                    dayViewContainer.blueDotView.Visibility = results.Any(x => x.LearnType == LearnType.Quiz) ? ViewStates.Visible : ViewStates.Gone;
                    dayViewContainer.redDotView.Visibility = results.Any(x => x.LearnType == LearnType.Listen) ?  ViewStates.Visible : ViewStates.Gone;
                    dayViewContainer.greenDotView.Visibility = results.Any(x => x.LearnType == LearnType.Write) ?  ViewStates.Visible : ViewStates.Gone;
                    dayViewContainer.orangeDotView.Visibility = results.Any(x => x.LearnType == LearnType.Speech) ? ViewStates.Visible : ViewStates.Gone;
                }
                else
                {
                    ClearDots(dayViewContainer);
                }
            }

            private void ClearDots(DayViewContainer dayViewContainer)
            {
                dayViewContainer.blueDotView.Visibility = dayViewContainer.redDotView.Visibility =
                    dayViewContainer.greenDotView.Visibility = dayViewContainer.orangeDotView.Visibility = ViewStates.Gone;
            }

            /// <summary>
            /// Called by the calendar for each day view it inflates; each container keeps the
            /// activity so taps can call SetStatistics.
            /// </summary>
            public Java.Lang.Object Create(View view)
            {
                return new DayViewContainer(view, _activity);
            }
        }

        /// <summary>
        /// Kotlin one-argument function used as the calendar's month scroll callback; Invoke
        /// receives the CalendarMonth scrolled to.
        /// </summary>
        private class MonthScrollListener : Java.Lang.Object, IFunction1
        {
            private readonly StatisticsCalendarActivity _activity;

            public MonthScrollListener(StatisticsCalendarActivity activity)
            {
                _activity = activity;
            }

            public Java.Lang.Object Invoke(Java.Lang.Object p0)
            {
                var calendarMonth = (CalendarMonth)p0;
                // True when the scrolled month holds the selected date, which may differ from
                // today's month.
                var isCurrentMonth = selectedDate.Year == calendarMonth.Year && selectedDate.MonthValue == calendarMonth.Month;

                // The header and the results are only updated when the calendar's MaxRowCount is
                // 6; otherwise the callback only returns Unit.
                if (calendarView.MaxRowCount == 6)
                {
                    exOneYearText.Text = calendarMonth.Year.ToString();

                    // For the month holding the selection, the header reads the selected day and
                    // month; for example selecting the 12th gives "12" followed by that month's
                    // name. Other months show only the month name.
                    exOneMonthText.Text = isCurrentMonth
                        ? dayMonthTitleFormatter.Format(selectedDate)
                        : monthTitleFormatter.Format(calendarMonth.YearMonth).ToMonthName();

                    // Reloads the scrolled-to month. Only the month holding the selection lists a
                    // day; other months show an empty list with no placeholder, and are redrawn
                    // once reloaded so their dots use the new results.
                    _activity.RunOnUiThread(async () =>
                    {
                        await _activity.SetLevelResults(calendarMonth);

                        if (isCurrentMonth)
                        {
                            _activity.SetStatistics(selectedDate.DayOfMonth);
                        }
                        else
                        {
                            _activity.ViewModel.LevelResults.Clear();
                            _activity.ViewModel.IsNoAddedItemsVisible = false;
                            calendarView.NotifyMonthChanged(calendarMonth.YearMonth);
                        }
                    });
                } 

                // IFunction1 must return a Java object; Kotlin's Unit stands for a void lambda
                // result.
                return Kotlin.Unit.Instance;
            }
        }

        /// <summary>
        /// Clears resultsPerDay and refills it from the view model for one month: the given month,
        /// or the selected date's month when none is passed. Each result gets a progress color
        /// picked by truncating Result divided by 3.125; for example a Result of 50 gives index 16
        /// and a Result of 10 gives index 3. Results are then grouped by day number.
        /// </summary>
        private async Task SetLevelResults(CalendarMonth calendarMonth = null)
        {
            resultsPerDay.Clear();

            var year = selectedDate.Year;
            var month = selectedDate.MonthValue;

            if (calendarMonth != null)
            {
                year = calendarMonth.Year;
                month = calendarMonth.Month;
            }

            var results = await ViewModel.GetLevelResultsByYearAndMonth(year, month);

            foreach (var levelResult in results)
            {
                var result = new LevelResultStatisticModel(levelResult, progressColors[(int)(levelResult.Result / 3.125)]);

                if (!resultsPerDay.ContainsKey(levelResult.Date.Day))
                    resultsPerDay.Add(levelResult.Date.Day, new List<LevelResultStatisticModel> { result });
                else
                    resultsPerDay[levelResult.Date.Day].Add(result);
            }
        }

        /// <summary>
        /// Fills the view model's list for one day of the loaded month. A day with no entry shows
        /// the empty-list placeholder; otherwise results appear newest first. The list is cleared
        /// first so an earlier day's items never stay.
        /// </summary>
        private void SetStatistics(int day)
        {
            ViewModel.LevelResults.Clear();

            if (!resultsPerDay.ContainsKey(day))
            {
                ViewModel.IsNoAddedItemsVisible = true;
                return;
            }

            ViewModel.IsNoAddedItemsVisible = false;
            ViewModel.LevelResults.AddRange(resultsPerDay[day].OrderByDescending(x => x.Date));
        }
    }
}
