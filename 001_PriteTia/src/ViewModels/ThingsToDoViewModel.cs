/*
 * Drives a map screen that shows points of interest filtered by category, with an address search
 * and a detail sheet for the selected feature. Loading goes through the messenger in two hops. A
 * map-ready or camera-idle event publishes LoadThingsToDoDataMessage. Its handler fetches
 * categories and publishes GetFeatureSummariesMessage, whose handler requests summaries for the
 * current BoundingBox and the enabled category ids and rebuilds pins, lines and polygons. All
 * three message handlers drop messages whose Sender is another instance. One searched or
 * current-location address pin is kept across refreshes in _selectedAddressPin with its feature
 * id, so selection and tap logic can treat it apart from feature pins.
 */
using System;
using PriteTia.Messages;
using PriteTia.Models;
using System.Threading.Tasks;
using System.Reactive.Linq;
using PriteTia.Exceptions;
using Plugin.Permissions.Abstractions;
using System.Collections.Generic;
using Plugin.Geolocator.Abstractions;
using System.Diagnostics;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using PriteTia.Interfaces;
using Plugin.Messaging;
using Position = Xamarin.Forms.GoogleMaps.Position;
using System.Linq;
using MvvmCross.Logging;
using MvvmCross.ViewModels;
using System.Reactive;
using MvvmCross.Commands;
using FFImageLoading.Forms;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using System.Windows.Input;
using PriteTia.Helpers;
using Acr.UserDialogs;
using System.Collections.ObjectModel;
using ReactiveUI.SourceGenerators;
using MvvmCross;
using ReactiveUI;

namespace PriteTia.ViewModels
{
    public partial class ThingsToDoViewModel : MvxReactiveViewModel
    {
        private readonly IUserDialogs _userDialogs;
        private readonly IHelperSettings _helperSettings;
        private readonly IAppStateService _appStateService;
        private readonly ILocationService _locationService;
        private readonly ISoundService _soundService;
        private readonly IPhoneCallTask _phoneCallTask;
        private readonly IUrlService _urlService;
        private readonly IApiService _apiService;
        private readonly ILoadingDialogService _loadingDialogService;
        private readonly IMvxNavigationService _navigationService;
        private readonly IMvxLog _mvxLog;
        private readonly IMvxMessenger _messenger;

        /// <summary>
        /// Tolerance in degrees used by CanExecuteVisibleAreaChanged to decide whether the camera
        /// has left the initial position.
        /// </summary>
        private readonly double _latLonTolerance;
        private readonly Position _initialPosition;
        private readonly double _initialZoom;
        /// <summary>
        /// Raised to ask the view to collapse the bottom sheet; the view reaches it through
        /// CollapseBottomSheetInteraction.
        /// </summary>
        private readonly MvxInteraction _collapseBottomSheetInteraction = new MvxInteraction();

        /// <summary>
        /// Set just before navigating to the filters screen so that ViewAppearing reloads once on
        /// return, then cleared there.
        /// </summary>
        private bool _navigatedToFilters = false;
        /// <summary>
        /// The single address pin kept on the map. Its feature id is copied into
        /// _selectedAddressPinId so that summaries can be matched against it by id alone.
        /// </summary>
        private Pin _selectedAddressPin;
        private int _selectedAddressPinId;

        /// <summary>
        /// Wires the messenger subscriptions and the search pipeline. It then derives the starting
        /// camera and bounding box from the location service's default position, so the first
        /// summary request has an area before the camera ever moves.
        /// </summary>
        public ThingsToDoViewModel(
            IUserDialogs userDialogs,
            IHelperSettings helperSettings,
            IAppStateService appStateService,
            ILocationService locationService,
            ISoundService soundService,
            IPhoneCallTask phoneCallTask,
            IUrlService urlService,
            IApiService apiService,
            ILoadingDialogService loadingDialogService,
            IMvxMessenger messenger,
            IStatusBarService statusBarService,
            INetworkService networkService,
            IMvxNavigationService navigationService,
            IMvxLog mvxLog) : base(statusBarService, networkService, navigationService, mvxLog)
        {
            _helperSettings = helperSettings;
            _userDialogs = userDialogs;
            _appStateService = appStateService;
            _locationService = locationService;
            _soundService = soundService;
            _phoneCallTask = phoneCallTask;
            _urlService = urlService;
            _apiService = apiService;
            _loadingDialogService = loadingDialogService;
            _navigationService = navigationService;
            _mvxLog = mvxLog;
            _messenger = messenger;

            _mvxLog.Debug("ThingsToDoViewModel - constructor");
            _navigatedToFilters = false;

            // Every LoadingSpinnerMessage reaches this lambda, but only those sent by this
            // instance show or hide the dialog, with this passed to Show and Hide.
            _showLoadingSpinnerSubscriptionToken = _messenger.SubscribeOnMainThread<LoadingSpinnerMessage>(message =>
            {
                if (message.Sender != this)
                {
                    return;
                }

                if (message.ShowLoadingSpinner)
                {
                    _loadingDialogService.Show(this);
                }
                else
                {
                    _loadingDialogService.Hide(this);
                }
            });

            // On Android the load handler runs on a thread-pool thread and elsewhere on the main
            // thread. Because the handler is async void, the subscription does not wait for it in
            // either case.
            _loadThingsToDoDataSubscriptionToken = Device.RuntimePlatform == Device.Android
                ? _messenger.SubscribeOnThreadPoolThread<LoadThingsToDoDataMessage>(LoadThingsToDoDataMessageHandler)
                : _messenger.SubscribeOnMainThread<LoadThingsToDoDataMessage>(LoadThingsToDoDataMessageHandler);

            // Summary requests always run on a thread-pool thread, which is why
            // DoGetFeatureSummaries posts the map-control lists back to the main thread itself.
            _doGetFeatureSubscriptionToken = _messenger.SubscribeOnThreadPoolThread<GetFeatureSummariesMessage>(
                GetFeatureSummariesMessageHandler);

            // The pipeline waits for 300 ms without a change, trims, and drops a repeat of the
            // same trimmed text. It then resets the address list, switches between list and
            // floating button, and fetches suggestions only for non-blank text. Example: changing
            // "ab" to "ab " after the pause trims back to "ab" and is dropped by
            // DistinctUntilChanged.
            this.WhenAnyValue(vm => vm.SearchQuery)
                .Throttle(TimeSpan.FromMilliseconds(300), RxApp.MainThreadScheduler)
                .Select(x => x?.Trim())
                .DistinctUntilChanged()
                .Do(x =>
                {
                    ShowAddressListView = !string.IsNullOrWhiteSpace(x);
                    ShowFabButton = string.IsNullOrWhiteSpace(x);
                    // Clearing here, before any fetch, removes stale suggestions even when the new
                    // text is blank and no fetch follows.
                    Addresses = new List<Address>();
                })
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .Subscribe(async query => await DoGetAddresses(query));


            _initialPosition = _locationService.DefaultMapPosition;
            _initialZoom = Constants.DefaultGoogleMapsCameraZoom;
            _latLonTolerance = 0.00001;
            // InitialLocation, BoundingBox and the camera-idle guard all come from the same
            // position and zoom, so the first request covers the area the map opens on.
            InitialLocation = CameraUpdateFactory.NewPositionZoom(_initialPosition, _initialZoom );

            Images = new ObservableCollection<LoadAwareImageSource>();

            // The can-execute delegate gates the command separately for each ExternalLink
            // argument.
            FeatureExternalLinkClickedCommand =
                new MvxCommand<ExternalLink>(ExecuteFeatureExternalLinkClicked, StringHelpers.CanExecuteExternalLinkClicked);

            MapReadyCommand = new MvxCommand(ExecuteMapReady);

            // Seeds BoundingBox so that a load running before any CurrentMapSpan or
            // VisibleRegionChangedCommand update still has corners to send.
            BoundingBox = _locationService.GetBoundingBoxFromMapSpan(_locationService.GetMapSpanForPosition(_initialPosition, _initialZoom));  

            // Passed to the first GetFeatureSummaries call only; GetFeatureSummaryList clears it
            // afterwards.
            _isInitial = true;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            _mvxLog.Debug("ThingsToDoViewModel - Initialize");
        }

        /// <summary>
        /// Uses _messenger.Publish to get new feature summaries.
        /// </summary>
        /// <param name="message">Message.</param>
        private async void GetFeatureSummariesMessageHandler(GetFeatureSummariesMessage message)
        {
            // Errors from the fetch are logged, and the spinner is turned off after both success
            // and failure whenever the originating load turned it on.
            if (message.Sender != this)
            {
                return;
            }

            try
            {
                await DoGetFeatureSummaries(message.Categories);
            }
            catch (Exception e)
            {
                _mvxLog.ErrorException("Error getting feature summaries.", e);
            }

            // ShowLoadingSpinner is carried over from LoadThingsToDoDataMessage, so on success the
            // spinner opened by that handler is closed here.
            if (message.ShowLoadingSpinner)
            {
                _messenger.Publish(new LoadingSpinnerMessage(this, false));
            }
        }

        /// <summary>
        /// Uses _messenger.Publish to get loads the things to do data. This data is then pulished
        /// to observer via the GetFeatureSummariesMessageHandler method
        /// </summary>
        /// <param name="message">Message.</param>
        private async void LoadThingsToDoDataMessageHandler(LoadThingsToDoDataMessage message)
        {
            if (message.Sender != this)
            {
                return;
            }

            // The spinner stays on across the hop to GetFeatureSummariesMessageHandler, which
            // hides it. Only the failure path below hides it in this method.
            if (message.ShowLoadingSpinner)
            {
                _messenger.Publish(new LoadingSpinnerMessage(this, true));
            }

            try
            {
                // Get both PublicFacilities and ThingsToDo via Merge
                var categories = await _appStateService.GetCategories();
                // Publishing instead of calling DoGetFeatureSummaries directly moves the work onto
                // the thread-pool subscription set up in the constructor.
                _messenger.Publish(new GetFeatureSummariesMessage(this, categories, message.ShowLoadingSpinner));
            }
            catch (Exception e)
            {
                _mvxLog.ErrorException("Error getting things to do data.", e);
                if (message.ShowLoadingSpinner)
                {
                    _messenger.Publish(new LoadingSpinnerMessage(this, false));
                }
            }
        }

        /// <summary>
        /// Here we override to init do things when the view appears - we need to do this as
        /// If we are coming back from the filter screen then we want to reinit in case the
        /// filter categories have changed.
        /// </summary>
        public override void ViewAppearing()
        {
            base.ViewAppearing();

            // Clearing the flag before publishing means a later appearance without another filters
            // visit does not reload again.
            if (_navigatedToFilters)
            {
                _navigatedToFilters = false;
                try
                {
                    _messenger.Publish(new LoadThingsToDoDataMessage(this, true));
                }
                catch (Exception e)
                {
                    _mvxLog.ErrorException("Error initialsing Things to do", e);
                }
            }
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            base.ViewDestroy(viewFinishing);
        }

        #region map

        /// <summary>
        /// The tokens are kept for the view model's lifetime, because an MvvmCross messenger
        /// subscription lasts only while its token is referenced.
        /// </summary>
        private readonly MvxSubscriptionToken _showLoadingSpinnerSubscriptionToken;
        private readonly MvxSubscriptionToken _doGetFeatureSubscriptionToken;
        private readonly MvxSubscriptionToken _loadThingsToDoDataSubscriptionToken;

        private bool _searchActive;

        public bool SearchActive
        {
            get => _searchActive;
            set => Set(ref _searchActive, value);
        }

        private bool _noResultsFoundMessageVisible;

        public bool NoResultsFoundMessageVisible
        {
            get => _noResultsFoundMessageVisible;
            set => Set(ref _noResultsFoundMessageVisible, value);
        }

        private string _searchText;

        public string SearchText
        {
            get => _searchText;
            set => Set(ref _searchText, value);
        }

        [Reactive]
        public partial string SearchQuery { get; set; }


        /// <summary>
        /// A new command is built on each read. It collapses the bottom sheet only when search is
        /// about to open, then flips SearchActive and raises its change once more.
        /// </summary>
        public IMvxAsyncCommand ToggleSearchCommand => new MvxAsyncCommand(async () =>
        {
            if (!SearchActive)
            {
                _collapseBottomSheetInteraction.Raise();
            }
            SearchActive = !SearchActive;

            await RaisePropertyChanged(() => SearchActive);
        });

        public  IMvxInteraction CollapseBottomSheetInteraction => _collapseBottomSheetInteraction;

        private ObservableCollection<LoadAwareImageSource> _images;

        public ObservableCollection<LoadAwareImageSource> Images
        {
            get => _images;
            set => Set(ref _images, value);
        }

        /// <summary>
        /// Recomputed on each read, since changes to Images do not notify this property.
        /// DoGetFeature raises it after refilling Images.
        /// </summary>
        public LoadAwareImageSource FirstImage
        {
            get => Images?.FirstOrDefault();
        }

        /// <summary>
        /// These flags read straight from SelectedFeature, whose setter notifies only itself, so
        /// DoGetFeature raises each of them after loading a feature.
        /// </summary>
        public bool IsWheelChairAccessible => SelectedFeature?.Properties?.WheelchairAccess ?? false;

        public bool IsAddressVisible => SelectedFeature?.Properties?.Address != null;

        public bool IsPhoneVisible => SelectedFeature?.Properties?.Phone != null;

        public bool IsBusinessHoursVisible => SelectedFeature?.Properties?.BusinessHours != null;

        public bool FeatureDescriptionVisible => SelectedFeature?.Properties?.Description != null;

        /// <summary>
        /// When ExternalLinks is null the comparison null &gt; 0 is false, so the section stays
        /// hidden.
        /// </summary>
        public bool IsExternalLinksVisible => SelectedFeature?.Properties.ExternalLinks?.Count > 0;

        [Reactive]
        public partial bool ImagesVisible { get; set; } = false;

        private bool _singleImageVisible;

        public bool SingleImageVisible
        {
            get => _singleImageVisible;
            set => Set(ref _singleImageVisible, value);
        }

        private bool _multipleImagesVisible;

        public bool MultipleImagesVisible
        {
            get => _multipleImagesVisible;
            set => Set(ref _multipleImagesVisible, value);
        }

        private int _currentImagePosition = 0;

        public int CurrentImagePosition
        {
            get => _currentImagePosition;
            set => Set(ref _currentImagePosition, value);
        }

        /// <summary>
        /// Built on each read; the can-execute check keeps camera-idle events at the initial view
        /// from triggering a reload.
        /// </summary>
        public IMvxCommand<CameraIdledEventArgs> VisibleAreaChangedCommand =>
            new MvxCommand<CameraIdledEventArgs>(ExecuteVisibleAreaChanged, CanExecuteVisibleAreaChanged);

        /// <summary>
        /// The floating button shows only while the sheet is hidden and hides when the sheet is
        /// peeked or expanded.
        /// </summary>
        public ICommand BottomSheetHiddenCommand =>
            new Command<object>(o =>
            {
                ShowFabButton = true;
            });

        public ICommand BottomSheetPeekedCommand =>
            new Command<object>(o =>
            {
                ShowFabButton = false;
            });

        public ICommand BottomSheetExpandedCommand =>
            new Command<object>(o =>
            {
                ShowFabButton = false;
            });

        private Pin _selectedPin;

        /// <summary>
        /// Swaps icons between the old and new pin: the previous feature pin goes back to its
        /// unselected category icon and the new one gets the selected icon. Pins whose summary id
        /// matches the address pin are left alone in both steps, so the address marker keeps its
        /// own icon. Assigning the same pin returns early.
        /// </summary>
        public Pin SelectedPin
        {
            get => _selectedPin;
            set
            {
                if (_selectedPin == value)
                {
                    return;
                }

                if (_selectedPin?.Tag != null)
                {
                    if (_selectedPin.Tag is FeatureSummary selectedFeatureSummary &&
                        !IsSelectedAddressPinFeatureSummary(selectedFeatureSummary))
                    {
                        _selectedPin.Icon = _appStateService.GetThingsToDoUnselectedIcon(
                            selectedFeatureSummary.CategoryIcon, selectedFeatureSummary.CategoryColour);
                    }
                }

                // The old pin is restyled before Set, while the field still refers to it.
                Set(ref _selectedPin, value);

                if (_selectedPin?.Tag != null)
                {
                    if (_selectedPin.Tag is FeatureSummary selectedFeatureSummary &&
                        !IsSelectedAddressPinFeatureSummary(selectedFeatureSummary))
                    {
                        _selectedPin.Icon = _appStateService.GetThingsToDoSelectedIcon(selectedFeatureSummary.CategoryIcon,
                            selectedFeatureSummary.CategoryColour);
                    }
                }
            }
        }

        /// <summary>
        /// Compares by feature id. The null check on _selectedAddressPin prevents a match before
        /// any address pin exists, while the stored id is still 0.
        /// </summary>
        private bool IsSelectedAddressPinFeatureSummary(FeatureSummary selectedFeatureSummary)
        {
            return _selectedAddressPin != null && selectedFeatureSummary.Properties.Id == _selectedAddressPinId;
        }

        /// <summary>
        /// Tapping the address pin's own summary only hides the sheet. Any other summary is fetched
        /// and shown through DoGetFeature, and failures are only logged.
        /// </summary>
        public ICommand FeatureSelectedCommand =>
            new Command<object>(async fs =>
            {
                var selectedSummary = fs as FeatureSummary;

                if (_selectedAddressPin != null && selectedSummary != null && _selectedAddressPinId == selectedSummary.Properties.Id)
                {
                    IsBottomSheetVisible = false;
                    await RaisePropertyChanged(() => IsBottomSheetVisible);
                    return;
                }

                try
                {
                    await DoGetFeature(selectedSummary);
                }
                catch (Exception ex)
                {
                    _mvxLog.ErrorException("Error getting feature", ex);
                }
            });

        private CameraUpdate _initialLocation;

        public CameraUpdate InitialLocation
        {
            get => _initialLocation;
            set => Set(ref _initialLocation, value);
        }

        private MapSpan _currentMapSpan;

        /// <summary>
        /// Each new span recalculates BoundingBox, except when the centre is exactly (0, 0), which
        /// leaves the previous box in place.
        /// </summary>
        public MapSpan CurrentMapSpan
        {
            get => _currentMapSpan;
            set
            {
                Set(ref _currentMapSpan, value);

                _mvxLog.Debug("CurrentMapSpan updated");

                if (CurrentMapSpan.Center.Longitude.Equals(0) && CurrentMapSpan.Center.Latitude.Equals(0))
                {
                    return;
                }

                BoundingBox = _locationService.GetBoundingBoxFromMapSpan(CurrentMapSpan);
            }
        }

        private Feature _selectedFeature;

        public Feature SelectedFeature
        {
            get => _selectedFeature;
            set => Set(ref _selectedFeature, value);
        }

        #region FeatureToUI

        public string FeatureTitle
        {
            get => SelectedFeature?.Properties?.Name;
        }

        /// <summary>
        /// Joins street, suburb and postcode with ", " and drops blank parts, with a postcode of 0
        /// counted as absent. Example: "1 Main St", "" and 3000 give "1 Main St, 3000"; with no
        /// feature every part is blank and the result is empty.
        /// </summary>
        public string FeatureAddress
        {
            get
            {
                var fullAddress = new List<string>
                {
                    SelectedFeature?.Properties?.Address?.Address ?? string.Empty,
                    SelectedFeature?.Properties?.Address?.Suburb ?? string.Empty,
                    SelectedFeature?.Properties?.Address?.Postcode == 0 ? string.Empty : $"{SelectedFeature?.Properties?.Address?.Postcode}"
                }.Where(s => !string.IsNullOrWhiteSpace(s)).ToList();

                if (fullAddress.Any())
                {
                    return string.Join(", ", fullAddress);
                }

                return string.Empty;
            }
        }

        public string FeaturePhone
        {
            get => SelectedFeature?.Properties?.Phone;
        }

        public string FeatureBusinessHours
        {
            get => SelectedFeature?.Properties?.BusinessHours;
        }

        public string FeatureDescription
        {
            get => SelectedFeature?.Properties?.Description;
        }
        #endregion

        public ICommand PhoneNumberClickedCommand =>
            new Command<object>(o =>
            {
                // The click sound plays even when nothing is selected. FeaturePhone is dialled
                // only when a feature is selected and the device reports it can place calls.
                _soundService.KeyboardClick();

                if (SelectedFeature == null)
                {
                    return;
                }

                {
                    if (_phoneCallTask.CanMakePhoneCall)
                    {
                        _phoneCallTask.MakePhoneCall(FeaturePhone);
                    }
                }
            });

        public ICommand AddressClickedCommand =>
            new Command<object>(o =>
            {
                _soundService.KeyboardClick();

                if (SelectedFeature == null)
                {
                    return;
                }

                // The place URL is built from FeatureAddress twice: once to check that its
                // AbsoluteUri is not empty and once to open it.
                if (string.IsNullOrEmpty(_locationService.GetGoogleAddressPlaceUrl(FeatureAddress).AbsoluteUri))
                {
                    return;
                }

                _urlService.HandleUrlOpen(_locationService.GetGoogleAddressPlaceUrl(FeatureAddress).AbsoluteUri);
            });

        public IMvxCommand<ExternalLink> FeatureExternalLinkClickedCommand { get; }

        /// <summary>
        /// Geocodes the chosen suggestion by its place id and stores the coordinates on the
        /// Address. It then drops the address pin there, closes search and the list, moves the map
        /// and clears any selected feature. This command publishes no load itself; setting
        /// CurrentMapSpan only recalculates BoundingBox.
        /// </summary>
        public IMvxAsyncCommand<Address> AddressSelectedCommand =>
            new MvxAsyncCommand<Address>(async (address) =>
            {
                var googleAddress = await _apiService.GetGoogleAddressAsync(address.AddressId);

                address.Lat = googleAddress.Result.Geometry.Location.Lat;
                address.Lon = googleAddress.Result.Geometry.Location.Lng;
                // Suburb and Postcode are cleared on the model before its CompleteAddress is read
                // for the pin label.
                address.Suburb = "";
                address.Postcode = "";

                var position = new Position(address.Lat, address.Lon);

                UpdateSelectedAddressPin(position, address.CompleteAddress);

                ShowAddressListView = false;
                SearchActive = false;
                ShowFabButton = true;
                CurrentMapSpan = _locationService.GetMapSpanForPosition(position);
                CleanSelectedFeature();
            });

        /// <summary>
        /// Only one address pin is kept. The previous address pin is removed from a copy of the list
        /// before the new one is added, and the copy is then assigned so that MapPins raises a change.
        /// </summary>
        private void UpdateSelectedAddressPin(Position position, string label = "")
        {
            // A null MapPins, as before the first load, starts from an empty list.
            var mapPins = MapPins?.ToList();
            if (mapPins == null)
            {
                mapPins = new List<Pin>();
            }
            if (_selectedAddressPin != null)
            {
                mapPins.Remove(_selectedAddressPin);
            }

            _selectedAddressPin = _locationService.GetPinForPosition(position, label);
            // The cast throws if the pin's tag is not a FeatureSummary. The id it yields is what
            // SelectedPin and FeatureSelectedCommand use to recognise the address pin.
            _selectedAddressPinId = ((FeatureSummary)_selectedAddressPin.Tag).Properties.Id;
            
            // Render selected address on top of features with regards to zindex.
            _selectedAddressPin.ZIndex = 100000;
            mapPins.Add(_selectedAddressPin);
            MapPins = mapPins;
        }

        public Func<string, bool> OnWebViewNavigation
        {
            // Returns a delegate for the web view; each URL it receives goes to HandleUrlOpen, and
            // that call's bool result is returned.
            get => (url) => _urlService.HandleUrlOpen(url);
        }

        public ICommand DirectionButtonClickedCommand =>
            new Command<object>(async o =>
            {
                // Opens directions to the selected feature. Android gets a Google Maps URL with
                // the current position as origin, while other platforms get an Apple Maps URL with
                // only the destination. API errors are shown in an alert and anything else is
                // logged.
                try
                {
                    var random = new Random();
                    var currentPosition = await _locationService.GetCurrentLocation();
                    // Each axis is shifted by a random amount in [-2.5e-10, 2.5e-10) degrees; for
                    // example NextDouble 0.8 gives 0.8 * 5e-10 - 2.5e-10 = 1.5e-10.
                    var lat = currentPosition.Latitude + random.NextDouble() * 5e-10 - 2.5e-10;
                    var lon = currentPosition.Longitude + random.NextDouble() * 5e-10 - 2.5e-10;

                    // Built from the raw fields, so unlike FeatureAddress a postcode of 0 appears
                    // here as 0.
                    var dest = $"{SelectedFeature.Properties.Address.Address},{SelectedFeature.Properties.Address.Suburb},{SelectedFeature.Properties.Address.Postcode}";

                    var direction =
                        Device.RuntimePlatform == Device.Android
                            ? _locationService.GetGoogleMapsDirection($"{lat},{lon}", dest)
                            : _locationService.GetAppleMapsDirection(dest);
                    _urlService.HandleUrlOpen(direction.AbsoluteUri);
                }
                catch (ApiErrorException e)
                {
                    await _userDialogs.AlertAsync(e.Message);
                }
                catch (Exception e)
                {
                    _mvxLog.ErrorException("Error getting location", e);
                }
            });

        /// <summary>
        /// Specifies a set of places to be show in GoogleMaps control as pins.
        /// </summary>
        [Reactive]
        public partial List<Pin> MapPins { get; set; }

        /// <summary>
        /// Specifies the collection of polygons to show in GoogleMaps control.
        /// </summary>
        [Reactive]
        public partial List<Xamarin.Forms.GoogleMaps.Polygon> MapPolygons { get; set; }

        /// <summary>
        /// Specifies one or more polylines ( lines ) to show on the GoogleMaps control.
        /// </summary>
        [Reactive]
        public partial List<Polyline> MapPolylines { get; set; }

        public List<ExternalLink> SelectedFeatureExternalLinks
        {
            // Never null: with no feature or no links an empty list is returned.
            get => SelectedFeature?.Properties?.ExternalLinks ?? new List<ExternalLink>();
        }

        [Reactive]
        public partial bool IsBottomSheetVisible { get; set; }

        private bool _showFabButton = true;
        /// <summary>
        /// Starts true in the constructor and is cleared after the first summary request.
        /// </summary>
        private bool _isInitial;

        public bool ShowFabButton
        {
            get => _showFabButton;
            set => Set(ref _showFabButton, value);
        }

        private MapBoundingBoxModel _boundingBox;

        /// <summary>
        /// Corners sent with each summary request. CurrentMapSpan and VisibleRegionChangedCommand
        /// update it.
        /// </summary>
        public MapBoundingBoxModel BoundingBox
        {
            get => _boundingBox;
            set => Set(ref _boundingBox, value);
        }

        private List<PriteTia.Models.Polygon> _polygons;

        /// <summary>
        /// Polygons, Pins and Lines hold this app's own shapes from the last refresh; MapPolygons,
        /// MapPins and MapPolylines hold their map-control conversions.
        /// </summary>
        public List<PriteTia.Models.Polygon> Polygons
        {
            get => _polygons;
            set => Set(ref _polygons, value);
        }

        private List<PinEx> _pins;

        public List<PinEx> Pins
        {
            get => _pins;
            set => Set(ref _pins, value);
        }

        private List<LineString> _lines;

        public List<LineString> Lines
        {
            get => _lines;
            set => Set(ref _lines, value);
        }

        /// <summary>
        /// Only copies the text into SearchQuery; the reactive pipeline in the constructor does the
        /// throttled fetch. The third argument, true, allows concurrent executions.
        /// </summary>
        public IMvxAsyncCommand<string> SearchCommand => new MvxAsyncCommand<string>((x) =>
        {
            SearchQuery = x;
            return Task.CompletedTask;
        }, null, true);

        private string _searchResult;

        public string SearchResult
        {
            get => _searchResult;
            set => Set(ref _searchResult, value);
        }

        private List<Address> _addresses;

        public List<Address> Addresses
        {
            get => _addresses;
            set => Set(ref _addresses, value);
        }

        private bool _showAddressListView;

        public bool ShowAddressListView
        {
            get => _showAddressListView;
            set => Set(ref _showAddressListView, value);
        }

        private async Task DoGetFeature(FeatureSummary selectedSummary)
        {
            // Loads full details by summary id, then raises every derived display property, since
            // they are computed from SelectedFeature. Non-point features clear SelectedPin,
            // because only Point geometry gets a pin. Images are rebuilt from the feature's URLs
            // and the sheet is opened last.
            SelectedFeature = await _apiService.GetFeature(selectedSummary.Properties.Id);

            await RaisePropertyChanged(() => FeatureTitle);
            await RaisePropertyChanged(() => FeatureAddress);
            await RaisePropertyChanged(() => FeaturePhone);
            await RaisePropertyChanged(() => FeatureBusinessHours);
            await RaisePropertyChanged(() => IsWheelChairAccessible);
            await RaisePropertyChanged(() => IsAddressVisible);
            await RaisePropertyChanged(() => IsPhoneVisible);
            await RaisePropertyChanged(() => IsBusinessHoursVisible);
            await RaisePropertyChanged(() => FeatureDescription);
            await RaisePropertyChanged(() => FeatureDescriptionVisible);
            await RaisePropertyChanged(() => SelectedFeatureExternalLinks);
            await RaisePropertyChanged(() => IsExternalLinksVisible);

            if (selectedSummary.Geometry.Type != GeometryType.Point)
            {
                SelectedPin = null;
            }

            #region media handling
            // Resets the image position to the first image before the collection is refilled.
            CurrentImagePosition = 0;

            Images.Clear();

            if (SelectedFeature?.Properties?.Images?.Count > 0)
            {
                foreach (var image in SelectedFeature.Properties.Images)
                {
                    // new Uri throws on a malformed URL, which ends DoGetFeature before the sheet
                    // opens; FeatureSelectedCommand logs the exception.
                    var imageSource = ImageSource.FromUri(new Uri(image.ImageUrl));
                    Images.Add(new LoadAwareImageSource(imageSource));
                }

                ImagesVisible = true;
            }
            else
            {
                ImagesVisible = false;
            }

            await RaisePropertyChanged(() => Images);
            await RaisePropertyChanged(() => FirstImage);
            
            // One image shows the single-image view, two or more show the multi-image view, and
            // none shows neither.
            SingleImageVisible = Images.Count == 1;
            MultipleImagesVisible = Images.Count > 1;
            #endregion

            IsBottomSheetVisible = true;
            await RaisePropertyChanged(() => IsBottomSheetVisible);
        }

        private async Task DoGetFeatureSummaries(Categories categories)
        {
            // Requests summaries for the enabled categories inside BoundingBox and rebuilds the
            // shape lists from their geometries. It runs on a thread-pool thread, so the
            // map-control lists are posted to the main thread while the model lists are set
            // directly. The address pin is re-added on both the empty and the filled path, so a
            // refresh does not drop it. Any failure is logged and leaves the previous shapes in
            // place.
            try
            {

                var selectedFeatureIds = GetSelectedFeatureIds(categories);

                // Get features summaries via the boundary box and the selected feature ids
                var featureSummaryList = await GetFeatureSummaryList(selectedFeatureIds);

                // Display a message to user if if there is one from API (may be no messages)
                if (!string.IsNullOrEmpty(featureSummaryList?.Message))
                {
                    // The too-many-results message is suppressed; any other API message is shown
                    // as an alert, and processing continues.
                    if (featureSummaryList.Message != Copy.TooManyResultsError)
                    {
                        _userDialogs.Alert(featureSummaryList.Message, Copy.ErrorTitle, Copy.OK);
                    }
                }

                // A null result, or one without Features, clears every shape but keeps the address
                // pin.
                if (featureSummaryList?.Features == null)
                {
                    Pins = new List<PinEx>();
                    Lines = new List<LineString>();
                    Polygons = new List<PriteTia.Models.Polygon>();
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        MapPins = _selectedAddressPin != null ? new List<Pin> { _selectedAddressPin } : new List<Pin>();
                        MapPolylines = new List<Polyline>();
                        MapPolygons = new List<Xamarin.Forms.GoogleMaps.Polygon>();
                    });
                    return;
                }

                var pins = new List<PinEx>();
                var polygons = new List<PriteTia.Models.Polygon>();
                var lines = new List<LineString>();

                // Union merges both lists and drops entries that compare equal. The lookup below
                // matches on the feature's first category id, and SingleOrDefault throws if two
                // entries share that id; that exception is caught and logged at the end.
                var thingsToDoList = categories.PublicFacilities.Union(categories.ThingsToDo).ToList();

                foreach (var featureSummary in featureSummaryList.Features)
                {
                    // A stack walks nested geometry: each GeometryCollection pushes its members,
                    // and the loop pops until the stack is empty, so collections inside
                    // collections are flattened. Members are processed in reverse push order.
                    var geometry = new Stack<Geometry>();
                    geometry.Push(featureSummary.Geometry);

                    // Set category icons to whatever the current category is; a feature with no
                    // category gets no icon
                    var category = thingsToDoList.SingleOrDefault(c => c.Id == featureSummary.Properties.Categories?.FirstOrDefault());
                    if (category != null)
                    {
                        featureSummary.CategoryIcon = category.IconName;
                        featureSummary.CategoryColour = category.IconColour;
                    }

                    while (geometry.Count > 0)
                    {
                        var g = geometry.Pop();
                        switch (g.Type)
                        {
                            case GeometryType.MultiLineString:
                                foreach (var p in g.Lines)
                                {
                                    var line = new LineString();
                                    line.Points = p;
                                    line.FeatureSummary = featureSummary;
                                    lines.Add(line);
                                }

                                break;
                            case GeometryType.Point:
                                var pin = new PinEx
                                {
                                    Coords = new Position(g.Point.Latitude, g.Point.Longitude),
                                    FeatureSummary = featureSummary
                                };

                                // CustomUnselectedIcon is set only when the feature lists
                                // categories and the first one was found; otherwise it is left
                                // unset.
                                if (featureSummary.Properties?.Categories != null &&
                                    featureSummary.Properties.Categories.Any() && category != null)
                                {
                                    pin.CustomUnselectedIcon =
                                        _appStateService.GetThingsToDoUnselectedIcon(category.IconName, category.IconColour);
                                }

                                pins.Add(pin);
                                break;
                            case GeometryType.Polygon:
                                var polygon = new PriteTia.Models.Polygon
                                {
                                    Points = g.Polygon,
                                    FeatureSummary = featureSummary
                                };

                                polygons.Add(polygon);
                                break;
                            case GeometryType.MultiPolygon:
                                foreach (var p in g.Polygons)
                                {
                                    var polygonPart = new PriteTia.Models.Polygon();
                                    polygonPart.Points = p;
                                    polygonPart.FeatureSummary = featureSummary;
                                    polygons.Add(polygonPart);
                                }

                                break;
                            case GeometryType.LineString:
                                var singleLine = new LineString();
                                singleLine.Points = g.Line;
                                singleLine.FeatureSummary = featureSummary;
                                lines.Add(singleLine);
                                break;
                            case GeometryType.GeometryCollection:
                                foreach (var geom in g.Geometries)
                                {
                                    geometry.Push(geom);
                                }

                                break;
                        }
                    }
                }

                // Store
                Pins = pins;
                Lines = lines;
                Polygons = polygons;

                // The address pin is appended after conversion so it survives the refresh; its
                // ZIndex of 100000 keeps it drawn above the feature pins.
                var mapPins = Pins.Select(p => p.ToGoogleMaps()).ToList();
                if (_selectedAddressPin != null)
                {
                    mapPins.Add(_selectedAddressPin);
                }


                // The callback reads this refresh's own lists, not the shared properties that a
                // later refresh may already have replaced.
                Device.BeginInvokeOnMainThread(() =>
                {
                    MapPins = mapPins;
                    MapPolylines = lines.Select(p => p.ToGoogleMaps()).ToList();
                    MapPolygons = polygons.Select(p => p.ToGoogleMaps()).ToList();
                });

                _mvxLog.Debug($"Pins {Pins.Count} Polygons={Polygons.Count} Lines={Lines.Count}");
            }
            catch (Exception ex)
            {
                _mvxLog.ErrorException("Error getting feature summaries", ex);
            }
        }

        /// <summary>
        /// Loop through the PublicFacility and ThingsToDo (Features) lists to create a list of selected (on/off toggle) category feature ids.
        /// These ids are use to issue feature requests to the API.
        /// </summary>
        /// <returns>The selected feature identifiers.</returns>
        private List<int> GetSelectedFeatureIds(Categories categories)
        {
            // The two lists use different defaults. A public facility with no stored choice (null)
            // is off, while a thing to do with no stored choice is on. Example: facilities 1
            // (null) and 2 (true) with things 5 (null) and 6 (false) give [2, 5].
            var selectedFeatures = new List<int>();

            foreach (var publicFacility in categories.PublicFacilities)
            {
                var isSet = _helperSettings.GetCategorySelection(publicFacility.Id);
                if (isSet is true)
                {
                    selectedFeatures.Add(publicFacility.Id);
                }
            }

            _mvxLog.Debug($"DoGetFeatureSummaries after public facilities {selectedFeatures.Count} IDs");

            foreach (var thingsToDo in categories.ThingsToDo)
            {
                var isSet = _helperSettings.GetCategorySelection(thingsToDo.Id);
                if (isSet is null || isSet is true)
                {
                    selectedFeatures.Add(thingsToDo.Id);
                }
            }

            _mvxLog.Debug($"DoGetFeatureSummaries after ThingsToDo {selectedFeatures.Count} IDs");

            return selectedFeatures;
        }

        private async Task<FeatureSummaryList> GetFeatureSummaryList(List<int> selectedFeatureIds)
        {
            // With no enabled category, the request is skipped and an empty result is returned.
            if (selectedFeatureIds == null || selectedFeatureIds.Count == 0)
            {
                return new FeatureSummaryList();
            }
            // The box corners are read when the request is made, so the box in effect at that
            // moment is the one sent, not the box at publish time.
            var result = await _appStateService.GetFeatureSummaries(
                BoundingBox.SouthWestCorner.Latitude,
                BoundingBox.SouthWestCorner.Longitude,
                BoundingBox.NorthEastCorner.Latitude,
                BoundingBox.NorthEastCorner.Longitude,
                selectedFeatureIds,
                _isInitial
            );
            // Cleared after the first request whatever its result, so only that call passes true.
            _isInitial = false;

            // A result marked FromCache is returned only after a one-second delay.
            if (result?.FromCache is true)
            {
                await Task.Delay(1000);
            }

            return result;
        }

        public IMvxCommand<Position> MapClickedCommand =>
            new MvxCommand<Position>((p) =>
            {
                // A tap anywhere on the map clears the selection and closes search; the tapped
                // position is not used.
                CleanSelectedFeature();

                SearchActive = false;
            });

        /// <summary>
        /// async void, so callers do not wait for the change notification. Setting SelectedPin to
        /// null makes its setter restore the old pin's unselected icon before the sheet is
        /// collapsed and hidden.
        /// </summary>
        public async void CleanSelectedFeature()
        {
            SelectedFeature = null;
            SelectedPin = null;
            _collapseBottomSheetInteraction.Raise();
            IsBottomSheetVisible = false;
            await RaisePropertyChanged(() => IsBottomSheetVisible);
        }

        public ICommand VisibleRegionChangedCommand =>
            new Command((bb) => { BoundingBox = (MapBoundingBoxModel)bb; });

        private async Task DoGetAddresses(string query)
        {
            try
            {
                var placesResult = await _apiService.GetGoogleAddressesList(query);
                // Predictions become addresses without coordinates; AddressSelectedCommand fills
                // them in later from the place id.
                var sug = placesResult.Predictions.Select(p => new Address
                {
                    AddressId = p.PlaceId,
                    StreetAddress = p.Description,
                    Suburb = ""
                }).ToList();
                // Only the reply for the current trimmed query is kept. Example: requests go out
                // for "ab" and then "abc"; if the "ab" reply arrives last, SearchQuery trims to
                // "abc" and that reply is ignored.
                if (query == SearchQuery?.Trim())
                    Addresses = sug;
            }
            catch (Exception e)
            {
                _mvxLog.ErrorException("Get Addresses Failed", e);
            }
        }

        public IMvxAsyncCommand OpenLayersButtonCommand => new MvxAsyncCommand(async () =>
        {
            // The flag is set before navigating so that ViewAppearing reloads on return; the
            // selection is cleared after the Navigate task completes.
            _navigatedToFilters = true;
            await _navigationService.Navigate<ThingsToDoFiltersViewModel>();
            CleanSelectedFeature();
        });

        public IMvxAsyncCommand CurrentLocationButtonCommand => new MvxAsyncCommand(async () =>
        {
            try
            {
                // Pins the reverse-geocoded current position, moves the map there with 1 passed as
                // GetMapSpanForPosition's second argument, and clears the selection. Only
                // ApiErrorException is caught here.
                var currentPosition = await _locationService.GetCurrentLocation();

                var address = await _apiService.GetAddress(currentPosition.Latitude, currentPosition.Longitude);

                UpdateSelectedAddressPin(currentPosition, address.CompleteAddress);

                CurrentMapSpan = _locationService.GetMapSpanForPosition(currentPosition, 1);
                CleanSelectedFeature();
            }
            catch (ApiErrorException e)
            {
                await _userDialogs.AlertAsync(e.Message);
            }
        });

        public IMvxCommand MapReadyCommand { get; }

        #region private methods

        private void ExecuteFeatureExternalLinkClicked(ExternalLink link)
        {
            _soundService.KeyboardClick();

            _urlService.ExecuteExternalLinkClicked(link);
        }

        private void ExecuteMapReady()
        {
            // The first load after the map is ready turns the spinner on; later camera moves
            // reload without it.
            _messenger.Publish(new LoadThingsToDoDataMessage(this, true));
        }

        private void ExecuteVisibleAreaChanged(CameraIdledEventArgs arg)
        {
            _messenger.Publish(new LoadThingsToDoDataMessage(this, false));
        }

        /// <summary>
        /// To prevent the GoogleMap CameraIdleCommand from being called on construction of the page ( and command binding ), we need to make
        /// the commander ignore the 'spurious' event.
        /// </summary>
        /// <returns><c>true</c>, if execute owners is OK, <c>false</c> otherwise.</returns>
        /// <param name="arg">Argument.</param>
        private bool CanExecuteVisibleAreaChanged(CameraIdledEventArgs arg)
        {
            // Guard against spurious null CameraIdledEventArgs in Forms.GoogleMaps
            if (arg?.Position == null)
            {
                return false;
            }

            // Only enable this command when the map has moved beyond the initial view
            if (Math.Abs(arg.Position.Target.Latitude - _initialPosition.Latitude) > _latLonTolerance ||
                Math.Abs(arg.Position.Target.Longitude - _initialPosition.Longitude) > _latLonTolerance ||
                Math.Abs(arg.Position.Zoom - _initialZoom) > 0.000_1)
            {
                return true;
            }

            return false;
        }
        #endregion

        #endregion
    }
}
