/*
 * Lets the user search for and pick a home address, then moves on to notification settings. Text
 * reaches SearchQuery through SearchCommand. A reactive pipeline debounces, trims and deduplicates
 * it, and only terms over two characters query the API. Picking an address with
 * AddressSelectedCommand fills the search text, pins the map and enables Next. OnNextCommand saves
 * the address and zoom to settings, patches the session when editing a home address that is
 * already set, then navigates. Prepare must run before Initialize, which replays selection of a
 * passed-in address when editing.
 */
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using PriteTia.Interfaces;
using PriteTia.Models;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms.GoogleMaps;

namespace PriteTia.ViewModels
{
    public partial class EnterHomeAddressPageViewModel : MvxReactiveViewModel<(bool editAddress, Address selectedAddress, bool nextPageMyPlace), object>
    {
        private readonly IApiService _apiService;
        private readonly IUserDialogs _userDialogs;
        private readonly IHelperSettings _helperSettings;
        private readonly ILocationService _locationService;
        private readonly IMvxNavigationService _navigationService;
        private readonly IMvxLog _mvxLog;

        private bool _editAddress;
        /// <summary>
        /// Defaults to true until Prepare overwrites it; it is passed on to the notification
        /// settings page.
        /// </summary>
        private bool nextPageIsMyPlace = true;
        /// <summary>
        /// Set by AddressSelectedCommand and cleared by the next SearchCommand call, so that one
        /// call is skipped rather than searching the text the selection just wrote.
        /// </summary>
        private bool _ignoreSearchFlag;
        private double _mapInitialZoomLevel;
        private CameraPosition _cameraPosition;
        private CameraUpdate _initialLocation;
        private MapSpan _currentMapSpan;
        private IMvxAsyncCommand _nextButtonCommand;
        private List<Address> _addresses;
        private bool _showAddressListView;
        private bool _showNextButton;
        private Address _selectedAddress;
        private string _searchText;
        private List<Pin> _mapPins;
        private bool _noResultsFoundMessageVisible;

        public EnterHomeAddressPageViewModel(IApiService apiService, IUserDialogs userDialogs, IHelperSettings helperSettings, ILocationService locationService, IStatusBarService statusBarService, INetworkService networkService, IMvxNavigationService navigationService, IMvxLog mvxLog) : base(statusBarService, networkService, navigationService, mvxLog)
        {
            _apiService = apiService;
            _userDialogs = userDialogs;
            _helperSettings = helperSettings;
            _locationService = locationService;
            _navigationService = navigationService;
            _mvxLog = mvxLog;

            _mapInitialZoomLevel = _helperSettings.MapInitialZoomLevel;

            // Only a value that stays unchanged for 300 ms passes, and a trimmed value equal to
            // the last one is dropped. Each distinct value clears the list and hides the
            // no-results message, even short ones. Only three or more characters reach the API:
            // "ab" just clears the list, "abc" fetches.
            this.WhenAnyValue(x => x.SearchQuery)
              .Throttle(TimeSpan.FromMilliseconds(300), RxApp.MainThreadScheduler)
              .Select(x => x?.Trim())
              .DistinctUntilChanged()
              .Do(x => {
                  ShowAddressListView = ShouldShowAddressListView(x);
                  Addresses = new List<Address>();
                  NoResultsFoundMessageVisible = false;
              })
              .Where(x => !string.IsNullOrWhiteSpace(x) && x.Length > 2)
              .Subscribe(async term =>
              {
                  await DoGetAddresses(term);
              });

            _ignoreSearchFlag = false;
            // The map starts at the location service's default position, at the zoom read from
            // settings.
            InitialLocation = CameraUpdateFactory.NewPositionZoom(_locationService.DefaultMapPosition, _mapInitialZoomLevel);
        }

        /// <summary>
        /// Uses the same threshold as the pipeline's Where filter. Callers may pass untrimmed text,
        /// whose spaces count toward the length.
        /// </summary>
        private static bool ShouldShowAddressListView(string x)
        {
            return !string.IsNullOrWhiteSpace(x) && x.Length > 2;
        }

        public override void Prepare((bool editAddress, Address selectedAddress, bool nextPageMyPlace) parameter)
        {
            base.Prepare(parameter);
            _editAddress = parameter.editAddress;
            SelectedAddress = parameter.selectedAddress;
            nextPageIsMyPlace = parameter.nextPageMyPlace;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // Editing with an address already given shows it at once: it is pinned, its text is
            // filled in and Next is enabled.
            if (_editAddress && SelectedAddress != null && AddressSelectedCommand.CanExecute(SelectedAddress))
            {
                await AddressSelectedCommand.ExecuteAsync(SelectedAddress);
            }
        }

        [Reactive]
        public partial string SearchQuery { get; set; }

        public double MapInitialZoomLevel
        {
            get => _mapInitialZoomLevel;
            set => Set(ref _mapInitialZoomLevel, value);
        }

        public CameraPosition CameraPosition
        {
            get => _cameraPosition;
            set => Set(ref _cameraPosition, value);
        }

        public CameraUpdate InitialLocation
        {
            get => _initialLocation;
            set => Set(ref _initialLocation, value);
        }

        public MapSpan CurrentMapSpan
        {
            get => _currentMapSpan;
            set
            {
                Set(ref _currentMapSpan, value);
                _mvxLog.Debug("CurrentMapSpan updated");
            }
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();
            // A fresh command is created on each appearance, and any earlier one is cancelled
            // first.
            NextButtonCommand?.Cancel();
            NextButtonCommand = new MvxAsyncCommand(OnNextCommand);
        }

        public IMvxAsyncCommand ContactCouncilCommand
        {
            // Each read of this property builds a new command instance.
            get => new MvxAsyncCommand(async () =>
            {
                await _navigationService.Navigate<FeedbackPageViewModel>();
            });
        }

        public IMvxAsyncCommand NextButtonCommand
        {
            get => _nextButtonCommand;
            set => Set(ref _nextButtonCommand, value);
        }

        private async Task OnNextCommand()
        {
            // ShowNextButton follows SelectedAddress through its setter, so the warning below
            // appears when no address has been chosen.
            if (SelectedAddress != null && ShowNextButton)
            {
                _helperSettings.Address = SelectedAddress;
                // The zoom is saved only if the view has reported a camera position.
                if (CameraPosition != null) _helperSettings.MapInitialZoomLevel = CameraPosition.Zoom;

                if (_helperSettings.HomeAddressSet && _editAddress)
                {
                    // The address id is parsed as an int for the session patch. The reply's
                    // notification flags then overwrite the stored preferences.
                    var notificationSettings = await _apiService.PatchSessionUpdateAddress(int.Parse(SelectedAddress.AddressId));

                    // A null topic list counts as empty, which turns all four preferences off.
                    var notificationTopics = notificationSettings.NotificationTopics ?? new string[0];
                    _helperSettings.BinNotificationAvailable = notificationSettings.BinNotificationAvailable;
                    _helperSettings.CouncilJobsPreference = notificationTopics.Contains("councilJobs");
                    _helperSettings.BinNightPreference = notificationTopics.Contains("binNight");
                    _helperSettings.WaterRestrictionPreference = notificationTopics.Contains("waterRestrictionChanges");
                    _helperSettings.AdhocAlertsPreference = notificationTopics.Contains("adhoc");
                }

                // Edit is always true here; the second value comes from Prepare.
                await _navigationService.Navigate<NotificationsSettingsPageViewModel, (bool Edit, bool IsMyPlace)>((true, nextPageIsMyPlace));


            }
            else if (!ShowNextButton)
            {
                _userDialogs.Alert("Please select an address first.", "Warning");
            }
        }

        public List<Address> Addresses
        {
            get => _addresses;
            set => Set(ref _addresses, value);
        }

        public bool ShowAddressListView
        {
            get => _showAddressListView;
            set => Set(ref _showAddressListView, value);
        }

        public bool ShowNextButton
        {
            get => _showNextButton;
            set => Set(ref _showNextButton, value);
        }

        public Address SelectedAddress
        {
            get => _selectedAddress;
            set
            {
                Set(ref _selectedAddress, value);
                // Keeps ShowNextButton equal to whether an address is selected, including when it
                // is cleared to null.
                ShowNextButton = SelectedAddress != null;
            }
        }

        public string SearchText
        {
            get => _searchText;
            set => Set(ref _searchText, value);
        }

        public List<Pin> MapPins
        {
            get => _mapPins;
            set => Set(ref _mapPins, value);
        }

        public bool NoResultsFoundMessageVisible
        {
            get => _noResultsFoundMessageVisible;
            set => Set(ref _noResultsFoundMessageVisible, value);
        }

        /// <summary>
        /// The flag is set before SearchText changes, so the search triggered by that text is
        /// ignored. Single() throws unless the location service returns exactly one pin.
        /// </summary>
        public IMvxAsyncCommand<Address> AddressSelectedCommand => new MvxAsyncCommand<Address>(address =>
        {
            _ignoreSearchFlag = true;

            SearchText = address.CompleteAddress;
            SelectedAddress = address;
            MapPins = _locationService.GetPinListForPosition(new Position(SelectedAddress.Lat, SelectedAddress.Lon), "");
            CurrentMapSpan = _locationService.GetMapSpanForPosition(MapPins.Single().Position, 1);

            ShowAddressListView = false;

            return Task.CompletedTask;
        });

        /// <summary>
        /// No canExecute is given, and concurrent executions are allowed, so rapid keystrokes are
        /// not blocked by a running call.
        /// </summary>
        public IMvxAsyncCommand<string> SearchCommand => new MvxAsyncCommand<string>(searchString =>
        {
            if (_ignoreSearchFlag)
            {
                _ignoreSearchFlag = false;
                return Task.CompletedTask;
            }

            // Only empty text hides the message here. Whitespace-only text goes on to the
            // pipeline, which trims it and clears results there.
            if (string.IsNullOrEmpty(searchString))
            {
                NoResultsFoundMessageVisible = false;
            }

            SearchQuery = searchString;

            return Task.CompletedTask;
        }, null, true);

        public IMvxCommand<bool> SearchBarFocusedCommand => new MvxCommand<bool>(ExecuteSearchBarFocused);

        /// <summary>
        /// Losing focus does nothing. Gaining focus re-shows the list for long enough text and
        /// resubmits it. Unchanged text adds no new query, so the current list stays.
        /// </summary>
        private void ExecuteSearchBarFocused(bool isFocused)
        {
            if (!isFocused)
            {
                return;
            }

            ShowAddressListView = ShouldShowAddressListView(SearchText);
            SearchCommand.Execute(SearchText);
        }

        private async Task DoGetAddresses(string query)
        {
            try
            {
                var addresses = await _apiService.GetAddresses(query);

                // Drops stale replies. If "abc" is answered after the user typed "abcd", the query
                // no longer equals SearchQuery and the result is discarded.
                if (query != SearchQuery?.Trim())
                {
                    return;
                }

                // The message shows only for an empty reply. A failed request leaves the list that
                // the pipeline cleared empty and the message hidden.
                NoResultsFoundMessageVisible = addresses.Count == 0;

                Addresses = addresses;
            }
            catch (Exception e)
            {
                _mvxLog.ErrorException("Get Addresses Failed", e);
            }
        }
    }
}
