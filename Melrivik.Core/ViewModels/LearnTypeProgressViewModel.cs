/*
 * Receives a LearnProgressModel and shows its name as the header. Its SerializedProgress JSON is
 * deserialized into a list of ProgressItem and wrapped in a bindable collection, Answers.
 */
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Melrivik.Data.Models.ViewModels;
using Newtonsoft.Json;

namespace Melrivik.Core.ViewModels
{
    public class LearnTypeProgressViewModel : BaseViewModel, IMvxViewModel<LearnProgressModel>
    {
        public LearnTypeProgressViewModel(ILoggerFactory logProvider, IMvxNavigationService navigationService) : base(logProvider, navigationService)
        {
        }

        public void Prepare(LearnProgressModel parameter)
        {
            HeaderText = parameter.Name;
            Answers = new MvxObservableCollection<ProgressItem>(JsonConvert.DeserializeObject<List<ProgressItem>>(parameter.SerializedProgress));
        }

        private MvxObservableCollection<ProgressItem> _answers;

        public MvxObservableCollection<ProgressItem> Answers
        {
            get => _answers;
            set => SetProperty(ref _answers, value);
        }

        private string _headerText;

        public string HeaderText
        {
            get => _headerText;
            set => SetProperty(ref _headerText, value);
        }

    }
}
