/*
 * Lets the user pick the location for a report by typing a search, tapping the map, using the
 * device location or starting from a prefilled position, and hands the result back as an
 * EnterReportAddressModel when the page closes. The constructor subscribes to SearchQuery so that,
 * once typing settles, DoGetAddresses fills Addresses with suggestions. AddressSelectedCommand
 * then resolves the chosen suggestion to coordinates and tidied text, and GoToSelectedAddress
 * moves the map. MvvmCross calls Prepare before Initialize, so Prepare seeds SelectedAddress from
 * a valid incoming model, and Initialize either shows that spot with a pin or centres on the
 * device location. Map moves clear MapEnabled and restore it in finally, and map taps and
 * current-location requests are ignored while it is false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using PriteTia.Exceptions;
using PriteTia.Helpers;
using PriteTia.Interfaces;
using PriteTia.Models;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using ICommand = System.Windows.Input.ICommand;
using Command = Xamarin.Forms.Command;
using MvvmCross.Logging;

namespace PriteTia.ViewModels
{
    public partial class EnterReportAddressPageViewModel : MvxReactiveViewModel<EnterReportAddressModel,EnterReportAddressModel>
    {
        readonly IMvxNavigationService _navigation;
        private readonly ILocationService _locationService;
        private readonly IApiService _apiService;
        private readonly IMvxLog _mvxLog;
        private readonly IUserDialogs _userDialogs;
        CameraUpdate _initialLocation;
        MapSpan _currentMapSpan;
        private bool _mapEnabled = true;
        private readonly Random _random = new Random();
        
        /// <summary>
        /// Two navigation services are taken: navigation is kept for closing this page, and
        /// navigationService goes only to the base constructor.
        /// </summary>
        public EnterReportAddressPageViewModel(
            IMvxNavigationService navigation,
            ILocationService locationService, 
            IApiService apiService,
            IUserDialogs userDialogs,
            IStatusBarService statusBarService,
            INetworkService networkService,
            IMvxNavigationService navigationService, 
            IMvxLog mvxLog)
            : base(statusBarService, networkService,navigationService, mvxLog)
        {
            _navigation = navigation; 
            _locationService = locationService;
            _apiService = apiService;
            _mvxLog = mvxLog;
            _userDialogs = userDialogs;
            // Writes the backing field directly, so no change notification is raised.
            _hideExtraFeatures = true;
            
            // Throttle passes a value only after 300 ms with no further change, so typing "abc"
            // quickly produces one lookup. Trimming before DistinctUntilChanged means "abc " after
            // "abc" is not searched again. The Do step runs for blank terms too, so clearing the
            // box hides and empties the list, while the Where step keeps blank terms from reaching
            // DoGetAddresses.
            this.WhenAnyValue(x => x.SearchQuery)
                .Throttle(TimeSpan.FromMilliseconds(300), RxApp.MainThreadScheduler)
                .Select(term => term?.Trim())
                .DistinctUntilChanged()
                .Do(x =>
                {
                    ShowAddressListView = !string.IsNullOrWhiteSpace(x);
                    Addresses = new List<Address>();
                })
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .Subscribe(async (query) =>
                {
                    await DoGetAddresses(query);
                });
            
            CancelCommand = new MvxAsyncCommand(async () =>
            {
                await _navigation.Close<EnterReportAddressModel>(this);
            });
            
            InitialLocation = CameraUpdateFactory.NewPositionZoom(_locationService.DefaultMapPosition, Constants.DefaultGoogleMapsCameraZoom);
        }
        
        public override void Prepare(EnterReportAddressModel model)
        {
            base.Prepare(model);
            
            CurrentMapSpan = _locationService.GetMapSpanForPosition(_locationService.DefaultMapPosition, 1);
            
            // Only a model that reports IsValid seeds SelectedAddress. Its Address text is kept
            // here, but Initialize replaces the shown text with a reverse lookup of the
            // coordinates.
            if(model.IsValid)
            {
                SelectedAddress = new Address() {Lat =  model.Latitude, Lon = model.Longitude, StreetAddress = model.Address};
            }
        }

        public string DisplayText => Copy.Done.CapitalizeOnAndroid();

        [Reactive]public partial string SearchQuery { get; set; }

        public CameraUpdate InitialLocation
        {
            get => _initialLocation;
            set => Set( ref _initialLocation,value);
        }
        
        public MapSpan CurrentMapSpan
        {
            get => _currentMapSpan;
            set => Set(ref _currentMapSpan,value);
        }
        
        private bool _hideExtraFeatures;
        public bool HideExtraFeatures
        {
            get
            {
                return _hideExtraFeatures;
            }
            set
            {
                Set(ref _hideExtraFeatures, value);
            }
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            _userDialogs.ShowLoading();
            
            try
            {
                // A latitude or longitude of exactly 0 counts as no position, so a prefilled Lat
                // 0, Lon 151 takes the device-location branch.
                if (SelectedAddress != null && !SelectedAddress.Lat.Equals(0) && !SelectedAddress.Lon.Equals(0))
                {
                    var locationPosition = new Position(SelectedAddress.Lat,SelectedAddress.Lon);
                    var address = await _apiService.GetAddress(SelectedAddress.Lat,SelectedAddress.Lon);
                    DisplayedAddress = CenterPosition = address.CompleteAddress;
                    CurrentMapSpan = _locationService.GetMapSpanForPosition(locationPosition, 1);
                    // The span is set first, and the pins and info window follow after the
                    // service's delays, so the map has moved before the pin and its window appear.
                    await Task.Delay(_locationService.CentreMapDelay);
                    MapPins = _locationService.GetPinListForPosition(locationPosition);
                    await Task.Delay(_locationService.InfoDisplayDelay);
                    ShowInfoWindow = true;
                }
                else
                {   
                    var locationFailed = false;
                    
                    Position position = new Position();
                    
                    try
                    {
                        var currentLocation = await _locationService.GetCurrentLocation(10);
                        // NextDouble returns a value in [0,1), so each coordinate gets an offset
                        // in [-0.00000000025, 0.00000000025) degrees; a draw of 0.5 adds exactly
                        // 0.
                        position = new Position(currentLocation.Latitude +(_random.NextDouble()* 0.0000000005)-0.00000000025, 
                            currentLocation.Longitude + (_random.NextDouble() * 0.0000000005) - 0.00000000025);
                    }
                    catch
                    {
                        locationFailed = true;
                    }

                    if (locationFailed)
                    {
                        position = _locationService.DefaultMapPosition;
                        await _apiService.GetAddress(position.Latitude, position.Longitude);
                    }
                    
                    // This branch places no pin, so the info window is turned off.
                    CurrentMapSpan = _locationService.GetMapSpanForPosition(position);
                    ShowInfoWindow = false;
                }
            }
            catch (Exception e)
            {
                _mvxLog.ErrorException("Failed to initialise Report a Problem page", e);
            }
            finally
            {
                _userDialogs.HideLoading();
            }
        }

        public ICommand NextButtonCommand
        {
            get
            {
                // A new Command is made on each get, so the binding gets a fresh instance every
                // time the property is read. With no location chosen yet the result carries no
                // position, so the caller keeps its previous one.
                return new Command( async (o) =>
                {
                        // Coordinates fall back to 0 when nothing is selected. The text comes from
                        // DisplayedAddress, which selection and map moves set alongside
                        // SelectedAddress; after Initialize's prefilled path it holds the
                        // reverse-looked-up text.
                        var address = new EnterReportAddressModel
                        {
                            Latitude = SelectedAddress?.Lat ?? 0,
                            Longitude = SelectedAddress?.Lon ?? 0,
                            Address = DisplayedAddress
                        };
                        await _navigation.Close<EnterReportAddressModel>(this, address);
                });
            }
        }

        private bool _searchActive;
        public bool SearchActive
        {
            get
            {
                return _searchActive;
            }
            set
            {
                Set(ref _searchActive, value);
            }
        }

        public IMvxCommand ToggleSearchCommand
        {
            get
            {
                return new MvxCommand(() => { SearchActive = !SearchActive;});
            }
        }

        public IMvxCommand CancelCommand { get; private set; }

        private List<Pin> _mapPins;
        public List<Pin> MapPins
        {
            get
            {
                return _mapPins;
            }
            set
            {
                Set(ref _mapPins, value);
            }
        }

        private string _centerPosition;
        public string CenterPosition
        {
            get => _centerPosition;
            set
            {
                Set(ref _centerPosition, value);
                // PageTitle is computed from CenterPosition, so its change is raised here too.
                RaisePropertyChanged(() => PageTitle);
            }
        }
        
        public string PageTitle
        {
            get
            {
                // Blank or whitespace-only text falls back to the fixed location title.
                if (!string.IsNullOrWhiteSpace(CenterPosition))
                {
                    return CenterPosition;
                }
                
                return Copy.LocationPageTitle;                
            }
        }
        
        private string _displayedAddress;
        public string DisplayedAddress
        {
            get => _displayedAddress;
            set => Set(ref _displayedAddress, value);
        }
        
        private string _pinAddress;
        public string PinAddress
        {
            get => _pinAddress;
            set => Set(ref _pinAddress, value);
        }
        
        private bool _showInfoWindow;
        public bool ShowInfoWindow
        {
            get => _showInfoWindow;
            set
            {
                Set(ref _showInfoWindow, value);
                _mvxLog.Debug($"EnterReportAddressPageViewModel.SHowInfoWindow set to {value}");

                // A second notification is posted to the main thread whether or not Set found a
                // change, so the view is told again even when the value is the same.
                Device.BeginInvokeOnMainThread(() => { RaisePropertyChanged(() => ShowInfoWindow); });
            }
        }

        public IMvxAsyncCommand CurrentLocationButtonCommand
        {
            get
            {
                return new MvxAsyncCommand(GoToCurrentLocation);
            }
        }
        
        public IMvxAsyncCommand<Position> MapClickedCommand
        {
            get
            {
                return new MvxAsyncCommand<Position>(async (p) =>
                {
                    _mvxLog.Debug($"EnterReportAddressPageViewModel MapClickedCommand ShowInfoWindow = {ShowInfoWindow}");
                    // Taps are dropped while a map move is running.
                    if (!MapEnabled) return;
                    ShowInfoWindow = false;
                    await UpdateMapCentre(p);
                });
            }
        }

        public IMvxAsyncCommand MapMarkerClickedCommand
        {
            get
            {
                return new MvxAsyncCommand( async (o) =>
                {
                    // A marker tap toggles the info window. When showing it, the map is first
                    // recentred on the pin at the current radius; Single needs MapPins to hold
                    // exactly one pin and throws otherwise.
                    if (!ShowInfoWindow)
                    {
                        CurrentMapSpan = _locationService.GetMapSpanForPosition(MapPins.Single().Position, CurrentMapSpan.Radius.Kilometers);
                        await Task.Delay(200);
                        ShowInfoWindow = true;
                    }
                    else
                    {
                        ShowInfoWindow = false;
                    }
                });
            }
        }

        private List<Address> _addresses;
        public List<Address> Addresses
        {
            get
            {
                return _addresses;
            }
            set
            {
                Set(ref _addresses, value);
            }
        }

        private bool _showAddressListView;
        public bool ShowAddressListView
        {
            get
            {
                return _showAddressListView;
            }
            set
            {
                Set(ref _showAddressListView, value);
            }
        }


        private Address _selectedAddress;
        public Address SelectedAddress
        {
            get
            {
                return _selectedAddress;
            }
            set
            {
                Set(ref _selectedAddress, value);
            }
        }
        
        private string _searchText;
        public string SearchText
        {
            get => _searchText;
            set => Set(ref _searchText, value);
        }

        public bool MapEnabled
        {
            get => _mapEnabled;
            set => Set(ref _mapEnabled, value);
        }

        public IMvxAsyncCommand<string> SearchCommand
        {
            get
            {
                return new MvxAsyncCommand<string>((x) =>
                {
                    // Setting SearchQuery feeds the throttled pipeline from the constructor; the
                    // command does no lookup of its own.
                    SearchQuery = x;
                    return Task.CompletedTask;
                }, null, true);
            }
        }
        
        public IMvxAsyncCommand<Address> AddressSelectedCommand
        {
            get
            {
                return new MvxAsyncCommand<Address>(async (address) =>
                {
                    SelectedAddress = address;
                    _mvxLog.Debug($"EnterReportAddressPageViewModel AddressSelectedCommand ShowInfoWindow = {ShowInfoWindow}");
                    
                    // Suggestions from DoGetAddresses carry a place id and no coordinates, so
                    // their position comes from the place-details call. An address without an id,
                    // such as one set by a map move, is reverse-looked-up from its coordinates
                    // instead.
                    if (!string.IsNullOrWhiteSpace(SelectedAddress.AddressId))
                    {
                        var googleAddress =
                            await _apiService.GetGoogleAddressAsync(SelectedAddress.AddressId);
                        if (googleAddress.Result == null)
                        {
                            // With no details result the method stops here: SelectedAddress is
                            // already the tapped suggestion, but the list stays open and the map
                            // does not move.
                            return;
                        }

                        SelectedAddress.Lat = googleAddress.Result.Geometry.Location.Lat;
                        SelectedAddress.Lon = googleAddress.Result.Geometry.Location.Lng;
                        // Suburb and Postcode are emptied because only the formatted text and
                        // coordinates come from the details reply.
                        SelectedAddress.Suburb = "";
                        SelectedAddress.Postcode = "";
                        SelectedAddress.StreetAddress = googleAddress.Result.FormattedAddress;
                    }
                    else
                    {
                        SelectedAddress.StreetAddress = (await _apiService.GetAddress(SelectedAddress.Lat, SelectedAddress.Lon)).CompleteAddress;
                    }
                    
                    // remove 'Australia' and if left with a trailing comma, remove it as well
                    
                    var parts = SelectedAddress.StreetAddress.Split(',');
                    if (parts.Length != 0)
                    {
                        // Every comma-separated part that is just "australia" (case-insensitive) is
                        // dropped. The other parts are kept in order, repeats too, and trimmed
                        // before they are joined with ", ".
                        var items = parts.Where(m => m.Trim().ToLower() != "australia");
                        // For "12 King St, Sydney NSW 2000, Australia" the parts are "12 King St",
                        // " Sydney NSW 2000" and " Australia"; the last is dropped and the result
                        // is "12 King St, Sydney NSW 2000".
                        SelectedAddress.StreetAddress = string.Join(", ", items.Select(m => m.Trim()));
                    }

                    // A final whole number that follows a word with no comma is split off with a
                    // comma. Continuing the example, the last tokens are "NSW" and "2000". "2000"
                    // becomes ", 2000", joining gives "... NSW , 2000", and the Replace yields "12
                    // King St, Sydney NSW, 2000". If the second-last token already holds a comma,
                    // nothing changes. The Replace also collapses any other " ," in the text.
                    var addressParts = SelectedAddress.StreetAddress.Split(' ');
                    if (addressParts.Length > 1)
                    {
                        var partCount = addressParts.Length;
                        if (!addressParts[partCount - 2].Contains(",") && int.TryParse(addressParts[partCount - 1],out _))
                        {
                            addressParts[partCount - 1] = ", " + addressParts[partCount - 1];
                            SelectedAddress.StreetAddress = string.Join(" ", addressParts);
                            SelectedAddress.StreetAddress = SelectedAddress.StreetAddress.Replace(" ,", ",");
                        }
                    }
                    
                    CenterPosition = DisplayedAddress = SelectedAddress.StreetAddress;
                    
                    // PinAddress is only filled while it is blank, so later selections leave the
                    // first one in place.
                    if (string.IsNullOrWhiteSpace(PinAddress))
                    {
                        PinAddress = SelectedAddress.StreetAddress;
                    }
                    
                    // The list and search bar are closed before the map moves.
                    ShowAddressListView = false;
                    SearchActive = false;
                    // GoToSelectedAddress does nothing when CompleteAddress is blank, so the map
                    // stays where it was.
                    await GoToSelectedAddress(SelectedAddress);
                });
            }
        }

        private async Task DoGetAddresses(string query)
        {
            try
            {
                // Each prediction becomes an Address holding its place id and description;
                // coordinates are fetched only when one is chosen.
                var addresses =  new List<Address>((await _apiService.GetGoogleAddressesList(query))
                    .Predictions.Select(p => new Address()
                    {
                        AddressId= p.PlaceId,
                        StreetAddress = p.Description,
                        Suburb = ""
                    }));
                
                // A reply is kept only if its query still matches the current trimmed SearchQuery.
                // If "12 Ki" answers after the user has typed "12 King", it is dropped, and the
                // later lookup fills the list.
                if (query == SearchQuery?.Trim())
                {
                    Addresses = addresses;
                }
            }
            catch (Exception e)
            {
                // On failure the list stays as the pipeline left it, which is empty.
                _mvxLog.ErrorException("Get Addresses Failed", e);
            }
        }

        private async Task GoToSelectedAddress(Address address)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(address.CompleteAddress))
                {
                    return;
                }
                
                // While MapEnabled is false, map taps and current-location requests return at
                // once. The finally block restores it even when a step throws.
                MapEnabled = false;
                // Old pins are cleared before the map moves, and the new pin is placed only after
                // the centre delay.
                MapPins = new List<Pin>();
                _mvxLog.Debug($"EnterReportAddressPageViewModel GoToSelectedAddress ShowInfoWindow = {ShowInfoWindow} Address={address.CompleteAddress}");
                SearchText = address.StreetAddress;
                CenterPosition = address.StreetAddress;
                CurrentMapSpan = _locationService.GetMapSpanForPosition(new Position(address.Lat, address.Lon));
                await Task.Delay(_locationService.CentreMapDelay);
                // The pin is placed at the span's centre rather than directly at the address
                // coordinates.
                MapPins = _locationService.GetPinListForPosition(CurrentMapSpan.Center);
                await Task.Delay(_locationService.InfoDisplayDelay);
                ShowInfoWindow = true;
            }
            catch (Exception e)
            {
                _mvxLog.ErrorException("GoToSelectedAddress failed", e);
            }
            finally
            {
                MapEnabled = true;
            }
        }
        
        private async Task GoToCurrentLocation()
        {
            try
            {
                _mvxLog.Debug($"EnterReportAddressPageViewModel GoToCurrentLocation ShowInfoWindow = {ShowInfoWindow}");
                // Returns before any location lookup while another map move is running.
                if (!MapEnabled) return;
                await NavigateImpl(async () =>
                {
                    var position = await _locationService.GetCurrentLocation(1);
                    await UpdateMapCentre(position);
                });
            }
            catch (ApiErrorException e)
            {
                await _userDialogs.AlertAsync(e.Message);
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Reverse-looks-up the given point and makes the result the selection, replacing any
        /// search choice; map taps and the current-location button both use it. Unlike
        /// GoToSelectedAddress, it places the pin at the exact point before the map moves, uses a
        /// 0.5 span and waits only once before the info window.
        /// </summary>
        public async Task UpdateMapCentre(Position newCentre)
        {
            try
            {
                _mvxLog.Debug($"EnterReportAddressPageViewModel UpdateMapCentre ShowInfoWindow = {ShowInfoWindow}");
                
                MapEnabled = false;
                var address = await _apiService.GetAddress(newCentre.Latitude, newCentre.Longitude);
                SelectedAddress = address;
                DisplayedAddress = 
                CenterPosition = address.CompleteAddress;
                SearchText = address.CompleteAddress;
                MapPins = _locationService.GetPinListForPosition(newCentre);
                CurrentMapSpan = _locationService.GetMapSpanForPosition(newCentre, 0.5);
                await Task.Delay(_locationService.CentreMapDelay);
                ShowInfoWindow = true;
            }
            catch (Exception e)
            {
                _mvxLog.ErrorException("Map Center failed", e);
            }
            finally
            {
                MapEnabled = true; 
            }
        }
    }
}
