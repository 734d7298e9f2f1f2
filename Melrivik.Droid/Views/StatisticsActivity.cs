/*
 * Shows the statistics screen with an options menu. The calendar item asks the view model to open
 * the calendar, and four other items switch the view model between daily, weekly, monthly and
 * all-time statistics.
 */
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.Views;
using AndroidX.AppCompat.Widget;
using Melrivik.Core.ViewModels;
using static Melrivik.Data.Models.Enums;
using CheeseBind;
using Xamarin.Essentials;

namespace Melrivik.Droid.Views
{
    [Android.App.Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class StatisticsActivity : BaseActivity<StatisticsViewModel>
    {
        [BindView(Resource.Id.toolbar)]
        private Toolbar toolbar;

        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.activity_statistics);
            SetToolbar(toolbar);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.statistics_menu, menu);

            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// The calendar icon is tinted white each time the menu is prepared; returning true keeps
        /// the menu displayed.
        /// </summary>
        public override bool OnPrepareOptionsMenu(IMenu menu)
        {
            base.OnPrepareOptionsMenu(menu);

            UpdateMenuItemColor(menu.FindItem(Resource.Id.actionCalendar), Color.White);

            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Item ids map to statistic types as written: actionHelloRed to Daily, actionHelloBlue
            // to Weekly, actionPrivacy to Monthly and actionAbout to All. Any other id changes
            // nothing here.
            switch (item.ItemId)
            {
                case Resource.Id.actionCalendar:
                    ViewModel.ShowCalendar();
                    break;
                case Resource.Id.actionHelloRed:
                    ViewModel.SetStatistics(StatisticType.Daily);
                    break;
                case Resource.Id.actionHelloBlue:
                    ViewModel.SetStatistics(StatisticType.Weekly);
                    break;
                case Resource.Id.actionPrivacy:
                    ViewModel.SetStatistics(StatisticType.Monthly);
                    break;
                case Resource.Id.actionAbout:
                    ViewModel.SetStatistics(StatisticType.All);
                    break;
            }

            // Every selection, matched or not, is also passed on to the base class.
            return base.OnOptionsItemSelected(item);
        }
    }
}
