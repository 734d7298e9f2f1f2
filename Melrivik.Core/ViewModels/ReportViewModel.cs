/*
 * Collects a title and message for a report and sends them through the application service,
 * together with the device and user ids. The report type and an optional item id arrive at
 * navigation as a JSON string. Prepare must run before SendCommand, which checks the fields, shows
 * a loader around the request and reports the outcome as a toast.
 */
using System;
using Melrivik.Core.Services.Interfaces;
using Melrivik.Data.Models.DTO;
using static Melrivik.Data.Models.Enums;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Melrivik.Core.ViewModels
{
    public class ReportViewModel : BaseViewModel, IMvxViewModel<string>
    {
        private readonly IApplicationService _applicationService;
        private ReportType reportType;
        private Guid? itemId;

        public ReportViewModel(ILoggerFactory logProvider, IMvxNavigationService navigationService, IApplicationService applicationService) : base(logProvider, navigationService)
        {
            _applicationService = applicationService;
        }
        
        public void Prepare(string parameter)
        {
            // The parameter must be a JSON object with a ReportType key; ItemId may be missing or
            // null, and then itemId stays null.
            var parsedParameter = JsonConvert.DeserializeObject<JObject>(parameter);
            reportType = parsedParameter["ReportType"].ToObject<ReportType>();
            itemId = parsedParameter["ItemId"]?.ToObject<Guid?>();
        }

        private IMvxAsyncCommand _sendCommand;
        public IMvxAsyncCommand SendCommand
        {
            // Created once on first access; because it runs inside ProcessIsBusy, taps while a
            // send is in progress are ignored.
            get { return _sendCommand ?? (_sendCommand = new MvxAsyncCommand(async () =>
                        await ProcessIsBusy(async () =>
                        {
                            // Title only has to be non-empty, but Message is trimmed first, so a
                            // message of only spaces is rejected while a title of only spaces
                            // passes.
                            if (string.IsNullOrEmpty(Title) || string.IsNullOrEmpty(Message?.Trim()))
                            {
                                ShowToast("Wypełnij wszystkie pola");
                                return;
                            }

                            loaderService.ShowLoader("Wysyłanie zgłoszenia...");
                            
                            var result = await _applicationService.SendReport(new ReportDTO(reportType, itemId, helperService.DeviceId, Title, Message, userService.UserId));

                            loaderService.HideLoader();

                            if (result == Result.Success)
                            {
                                ShowToast("Dziękujemy, zgłoszenie zostało wysłane.");
                                // Both fields are cleared only after a successful send, so a
                                // failed attempt keeps the text for a retry.
                                Title = Message = string.Empty;
                            }
                            else
                            {
                                ShowDefaultServerResponseMessage(result);
                            }
                        }))); }
        }
        
        private string _title;
        public string Title { get => _title; set => SetProperty(ref _title, value); }

        private string _message;
        public string Message { get => _message; set => SetProperty(ref _message, value); }
    }
}
