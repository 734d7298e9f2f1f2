/*
 * Serves a calendar of level results. It offers queries on levelResultRepository filtered by the
 * current userService.UserId: the earliest date, and the results for one calendar month. It also
 * provides a set-name lookup by id and a LevelResults collection. SelectLevelResultCommand opens
 * LevelSummaryViewModel for a chosen entry.
 */
using Melrivik.Data.Models.ViewModels;
using Melrivik.Data.Repository;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Threading.Tasks;

namespace Melrivik.Core.ViewModels
{
    public class StatisticsCalendarViewModel : BaseViewModel
    {
        #region PRIVATE_FIELDS
        private readonly ISetRepository _setRepository;
        private IMvxAsyncCommand<LevelResultStatisticModel> _selectLevelResultCommand;
        private MvxObservableCollection<LevelResultStatisticModel> _levelResults;
        #endregion

        public StatisticsCalendarViewModel(ILoggerFactory logProvider, IMvxNavigationService navigationService, ISetRepository setRepository) : base(logProvider, navigationService)
        {
            _setRepository = setRepository;
            // Created here so a bound view finds an empty collection rather than null when it
            // first reads the property.
            LevelResults = new MvxObservableCollection<LevelResultStatisticModel>();
        }

        public async Task<System.Collections.Generic.List<Data.Models.Entities.LevelResultEntity>> GetLevelResultsByYearAndMonth(int year, int month)
        {
            // Month must be between 1 and 12 and the year must be valid, or the DateTime
            // constructor throws ArgumentOutOfRangeException.
            DateTime startDate = new DateTime(year, month, 1);
            // Gives the last day of the month at midnight. Month 2 of a leap year gives day 29,
            // and month 12 rolls into the next January and steps back to day 31.
            DateTime endDate = startDate.AddMonths(1).AddDays(-1);
            return await levelResultRepository.GetByDate(startDate, endDate, userService.UserId);
        }
        public async Task<DateTime> GetStartDate()
        {
            return await levelResultRepository.GetStartDate(userService.UserId);
        }
        public async Task<string> GetSetName(Guid id)
        {
            // Returns null when the repository returns no set for the id.
            return (await _setRepository.Get(id))?.Name;
        }

        #region COMMANDS
        public IMvxAsyncCommand<LevelResultStatisticModel> SelectLevelResultCommand
        {
            get
            {
                // Each invocation wraps the selected item in a LevelResultModel and passes it as
                // the navigation parameter.
                return _selectLevelResultCommand ?? (_selectLevelResultCommand = new MvxAsyncCommand<LevelResultStatisticModel>(async (item) =>
                {
                    await ProcessIsBusy(async () =>
                    {
                        // isNetworkRequired is false: this navigation needs no connection.
                        await NavigationService.Navigate<LevelSummaryViewModel, LevelResultModel>(new LevelResultModel(item));
                    }, false);
                }));
            }
        }
        #endregion
        #region PROPERTIES
        public MvxObservableCollection<LevelResultStatisticModel> LevelResults
        {
            get { return _levelResults; }
            set { SetProperty(ref _levelResults, value); }
        }
        #endregion
    }
}
