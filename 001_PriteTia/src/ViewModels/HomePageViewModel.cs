using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using PriteTia.Interfaces;
using PriteTia.Models;

namespace PriteTia.ViewModels
{
    /// <summary>
    /// The home hub: My Place (or its set-up), Report a problem, Things to do, What's On and News.
    /// The My Place text follows whether a home address is set.
    /// </summary>
    public class HomePageViewModel : BaseViewModel
    {
        private readonly IHelperSettings _helperSettings;
        private readonly IMvxNavigationService _navigationService;
        private string _myPlaceText;
        private bool _isHomeAddressSet;

        public HomePageViewModel(IHelperSettings helperSettings, IStatusBarService statusBarService, INetworkService networkService, IMvxNavigationService navigationService, IMvxLog mvxLog) : base(statusBarService, networkService, navigationService, mvxLog)
        {
            _helperSettings = helperSettings;
            _navigationService = navigationService;
            RefreshHomeAddress();
        }

        public string MyPlaceText
        {
            get => _myPlaceText;
            set => Set(ref _myPlaceText, value);
        }

        public bool IsHomeAddressSet
        {
            get => _isHomeAddressSet;
            set => Set(ref _isHomeAddressSet, value);
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();
            // The address may have been set or removed on another screen.
            RefreshHomeAddress();
        }

        private void RefreshHomeAddress()
        {
            IsHomeAddressSet = _helperSettings.HomeAddressSet;
            MyPlaceText = IsHomeAddressSet ? Copy.MyPlaceTitle : Copy.SetupMyPlace;
        }

        /// <summary>
        /// Opens My Place once a home address is set, otherwise the address search, which then goes
        /// on to My Place.
        /// </summary>
        public IMvxAsyncCommand MyPlaceCommand => new MvxAsyncCommand(() => NavigateImpl(() =>
            _helperSettings.HomeAddressSet
                ? _navigationService.Navigate<MyPlacePageViewModel>()
                : _navigationService.Navigate<EnterHomeAddressPageViewModel, (bool, Address, bool)>((false, null, true))));

        public IMvxAsyncCommand ReportAProblemCommand => new MvxAsyncCommand(() => NavigateImpl(() =>
            _navigationService.Navigate<ReportPageViewModel, ReportPageModel>(new ReportPageModel { Title = Copy.ReportAProblem })));

        /// <summary>
        /// The Things-to-do introduction comes first until it has been seen.
        /// </summary>
        public IMvxAsyncCommand ThingsToDoCommand => new MvxAsyncCommand(() => NavigateImpl(() =>
            _helperSettings.TTDOnboardingViewed
                ? _navigationService.Navigate<ThingsToDoViewModel>()
                : _navigationService.Navigate<TTDOnBoardingViewModel>()));

        public IMvxAsyncCommand WhatsOnCommand => new MvxAsyncCommand(() => NavigateImpl(() => _navigationService.Navigate<PublicEventsPageViewModel>()));

        public IMvxAsyncCommand NewsCommand => new MvxAsyncCommand(() => NavigateImpl(() => _navigationService.Navigate<NewsPageViewModel>()));
    }
}
