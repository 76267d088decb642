/*
 * Drives the page for the user's home address. It shows the stored address, the session's home
 * information and water telemetry, and a count of enabled notification types. Each time the view
 * appears, InitView reads the address and four notification preferences from settings, loads the
 * session through the API service, and then updates the count. Commands navigate to reporting,
 * address change, bin details and notification settings. One command removes the address on the
 * server and resets the matching local settings before returning to MasterDetailViewModel.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using PriteTia.Helpers;
using PriteTia.Interfaces;
using PriteTia.Messages;
using PriteTia.Models;

namespace PriteTia.ViewModels
{
    public class MyPlacePageViewModel : BaseViewModel
    {
        private readonly IApiService _apiService;
        private readonly IMvxMessenger _messenger;
        private readonly ISoundService _soundService;
        private readonly IHelperSettings _helperSettings;
        private readonly IMvxNavigationService _navigationService;
        private readonly IUrlService _urlService;
        private Address _selectedAddress;
        private string _streetsuburbAddress;
        private HomeInfo _homeInfo;
        private int _notificationActive;

        public MyPlacePageViewModel(ISoundService soundService, IApiService apiService, IMvxMessenger messenger, IHelperSettings helperSettings, IStatusBarService statusBarService, INetworkService networkService, IMvxNavigationService navigationService, IUrlService urlService, IMvxLog mvxLog) : base(statusBarService, networkService, navigationService, mvxLog)
        {
            _apiService = apiService;
            _messenger = messenger;
            _soundService = soundService;
            _helperSettings = helperSettings;
            _navigationService = navigationService;
            _urlService = urlService;
            ExternalLinkClickedCommand = new MvxCommand<ExternalLink>(ExecuteExternalLinkClicked, StringHelpers.CanExecuteExternalLinkClicked);
        }

        /// <summary>
        /// An async void override, so the caller does not wait for InitView to finish.
        /// </summary>
        public override async void ViewAppearing()
        {
            IsLoading = false;
            base.ViewAppearing();
            await InitView();
        }

        private async Task InitView()
        {
            IsLoading = true;
            UpdateAddress();

            // Preferences are read before the session call, so the count reflects the settings as
            // they were when the page started loading.
            var councilJobs = _helperSettings.CouncilJobsPreference;
            var adhocAlerts = _helperSettings.AdhocAlertsPreference;
            var waterRestrictionsChanges = _helperSettings.WaterRestrictionPreference;
            var binNightReminders = _helperSettings.BinNightPreference;

            await DoGetHomeInfoAsync();

            UpdateNotificationActive(councilJobs, waterRestrictionsChanges, binNightReminders, adhocAlerts);
            IsLoading = false;
        }

        /// <summary>
        /// Counts how many of the four flags are true, giving 0 to 4. For example, councilJobs and
        /// binNightReminders true with the other two false gives 2.
        /// </summary>
        private void UpdateNotificationActive(bool councilJobs, bool waterRestrictionsChanges, bool binNightReminders, bool adhocAlerts)
        {
            var notificationCount = 0;
            if (councilJobs)
            {
                notificationCount += 1;
            }

            if (waterRestrictionsChanges)
            {
                notificationCount += 1;
            }

            if (binNightReminders)
            {
                notificationCount += 1;
            }

            if (adhocAlerts)
            {
                notificationCount += 1;
            }
            NotificationActive = notificationCount;
        }

        /// <summary>
        /// Expects an address in settings; if it is null, reading StreetAddress throws. With
        /// StreetAddress "12 Main St" and Suburb "Eastside", the label becomes "12 Main St,
        /// Eastside".
        /// </summary>
        private void UpdateAddress()
        {
            SelectedAddress = _helperSettings.Address;
            StreetSuburbAddress = $"{SelectedAddress.StreetAddress}, {SelectedAddress.Suburb}";
        }

        public Address SelectedAddress
        {
            get => _selectedAddress;
            set => this.Set(ref _selectedAddress, value, nameof(SelectedAddress));
        }

        public string StreetSuburbAddress
        {
            get => _streetsuburbAddress;
            set => this.Set(ref _streetsuburbAddress, value, nameof(StreetSuburbAddress));
        }

        public HomeInfo HomeInfo
        {
            get => _homeInfo;
            set => this.Set(ref _homeInfo, value, nameof(HomeInfo));
        }

        public int NotificationActive
        {
            get => _notificationActive;
            set => this.Set(ref _notificationActive, value, nameof(NotificationActive));
        }

        public IMvxCommand<ExternalLink> ExternalLinkClickedCommand { get; }

        /// <summary>
        /// Recomputed on each read, and empty when any step of the chain is null. It has no change
        /// notification of its own, so DoGetHomeInfoAsync raises it after HomeInfo changes.
        /// </summary>
        public List<ExternalLink> ExternalLinks => HomeInfo?.WaterRestrictions?.ExternalLinks ?? new List<ExternalLink>();

        /// <summary>
        /// Set without notification; DoGetHomeInfoAsync raises the change after assigning it.
        /// </summary>
        public List<WaterTelemetryDisplay> WaterTelemetryItems { get; set; }

        public IMvxAsyncCommand ReportBinProblemCommand
        {
            get
            {
                return new MvxAsyncCommand(async (CancellationToken cancellationToken) =>
                {
                    await NavigateImpl(() =>
                    {
                        // Opens the report in bin mode with the selected address's coordinates and
                        // description. SelectedAddress must be non-null here, which UpdateAddress
                        // arranges when the view appears.
                        return _navigationService.Navigate<ReportPageViewModel, ReportPageModel>(new ReportPageModel() { Title = Copy.BinReplaceRequest, LimitCategoriesToBinMode = true, AddressLatitude = SelectedAddress.Lat, AddressLongitude = SelectedAddress.Lon, AddressDescription = SelectedAddress.CompleteAddress });
                    });
                });
            }
        }

        public IMvxAsyncCommand ChangeAddressClickedCommand
        {
            get
            {
                return new MvxAsyncCommand(async () =>
                {
                    await NavigateImpl(async () =>
                    {
                        _soundService.KeyboardClick();
                        // The tuple marks this as a change-address search from the user flow and
                        // passes in the current address.
                        await _navigationService.Navigate<EnterHomeAddressPageViewModel, (bool isChangeAddressSearch, Address currentAddress, bool isUserFlow)>((true, SelectedAddress, true));
                    });
                });
            }
        }

        public IMvxAsyncCommand RemoveAddressClickedCommand
        {
            get
            {
                return new MvxAsyncCommand(async () =>
                {
                    await NavigateImpl(async () =>
                    {
                        _soundService.KeyboardClick();
                        var session = await _apiService.PatchSessionRemoveAddress();
                        // A missing topic list is treated as empty, so every preference below
                        // becomes false. Each preference is true only when its exact topic string
                        // is in the list the server returned.
                        var notificationTopics = session.NotificationTopics ?? new string[0];
                        _helperSettings.BinNotificationAvailable = session.BinNotificationAvailable;
                        _helperSettings.CouncilJobsPreference = notificationTopics.Contains("councilJobs");
                        _helperSettings.BinNightPreference = notificationTopics.Contains("binNight");
                        _helperSettings.WaterRestrictionPreference = notificationTopics.Contains("waterRestrictionChanges");
                        _helperSettings.AdhocAlertsPreference = notificationTopics.Contains("adhoc");
                        // Every category event is checked again, undoing any the user had turned
                        // off.
                        foreach (var categoryEvent in _helperSettings.CategoryEvents)
                        {
                            categoryEvent.IsChecked = true;
                        }
                        _helperSettings.Address = null;
                        _helperSettings.HomeAddressSet = false;
                        _helperSettings.MapInitialZoomLevel = Constants.DefaultGoogleMapsCameraZoom;
                        // Published after the settings are cleared, so handlers that read them see
                        // the address already removed.
                        _messenger.Publish(new RefreshMainMenuMessage(this));
                        await _navigationService.Navigate<MasterDetailViewModel>();
                    });
                });
            }
        }

        public IMvxAsyncCommand<object> BinInformationClickedCommand
        {
            get
            {
                return new MvxAsyncCommand<object>(binCollection =>
                {
                    // The command parameter must be a BinCollection, or the cast throws InvalidCastException.
                    return NavigateImpl(() => _navigationService.Navigate<BinDetailViewModel, BinCollection>((BinCollection)binCollection));
                });
            }
        }

        public IMvxAsyncCommand NotificationsSettingsClickedCommand
        {
            get
            {
                return new MvxAsyncCommand(() => NavigateImpl(() => _navigationService.Navigate<NotificationsSettingsPageViewModel>()));
            }
        }

        private async Task DoGetHomeInfoAsync()
        {
            // A null session or missing home info leaves HomeInfo null, and WaterTelemetryItems
            // then becomes null as well.
            var session = await _apiService.GetSession(true);
            HomeInfo = session?.HomeInfo;
            var waterTelemetryData = HomeInfo?.WaterRestrictions?.WaterTelemetry?.Data;
            // Groups readings by GroupHeader into one display item per distinct header, each
            // holding every reading with that header. For example, headers A, B, A give two items:
            // A with two readings and B with one.
            WaterTelemetryItems = waterTelemetryData
                    ?.Select(i => i.GroupHeader)
                    ?.Distinct()
                    ?.Select(gh => new WaterTelemetryDisplay
                    {
                        GroupHeader = gh,
                        GroupData = waterTelemetryData?.Where(d => d.GroupHeader == gh)?.ToList()
                    })
                    ?.ToList();
            await RaisePropertyChanged(() => WaterTelemetryItems);
            await RaisePropertyChanged(() => ExternalLinks);
        }

        /// <summary>
        /// Plays the click sound, then hands the link to the URL service. Whether the command may
        /// run is decided by StringHelpers.CanExecuteExternalLinkClicked.
        /// </summary>
        private void ExecuteExternalLinkClicked(ExternalLink externalLink)
        {
            _soundService.KeyboardClick();
            _urlService.ExecuteExternalLinkClicked(externalLink);
        }
    }
}
