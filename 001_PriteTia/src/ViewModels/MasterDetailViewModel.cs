using System;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using PriteTia.Interfaces;
using PriteTia.Messages;

namespace PriteTia.ViewModels
{
    /// <summary>
    /// Container of the side menu (MasterViewModel) and the home screen (HomePageViewModel). The
    /// optional string parameter is a deep link, opened once both are shown.
    /// </summary>
    public class MasterDetailViewModel : BaseViewModel<string, object>
    {
        private readonly IMvxMessenger _messenger;
        private readonly IMvxNavigationService _navigationService;
        private readonly IMvxLog _mvxLog;
        private readonly MvxSubscriptionToken _mainMenuDisplayToken;
        private readonly MvxSubscriptionToken _refreshMainMenuToken;
        private bool _masterPageDisplayed;
        private bool _pagesShown;
        private string _url;

        public MasterDetailViewModel(IMvxMessenger messenger, IStatusBarService statusBarService, INetworkService networkService, IMvxNavigationService navigationService, IMvxLog mvxLog) : base(statusBarService, networkService, navigationService, mvxLog, false)
        {
            _messenger = messenger;
            _navigationService = navigationService;
            _mvxLog = mvxLog;

            // A message without a value leaves the menu as it is.
            _mainMenuDisplayToken = _messenger.SubscribeOnMainThread<MainMenuDisplayMessage>(message =>
            {
                if (message.DisplayMainMenu.HasValue)
                {
                    MasterPageDisplayed = message.DisplayMainMenu.Value;
                }
            });

            // The menu and home are built again the next time this screen appears.
            _refreshMainMenuToken = _messenger.Subscribe<RefreshMainMenuMessage>(message => _pagesShown = false);
        }

        /// <summary>
        /// Bound two-way to the page's IsPresented, so it follows the menu being opened or closed.
        /// </summary>
        public bool MasterPageDisplayed
        {
            get => _masterPageDisplayed;
            set => Set(ref _masterPageDisplayed, value);
        }

        public override void Prepare(string parameter)
        {
            _url = parameter;
        }

        public override async void ViewAppearing()
        {
            base.ViewAppearing();

            if (_pagesShown)
            {
                return;
            }

            _pagesShown = true;
            await _navigationService.Navigate<MasterViewModel>();
            await _navigationService.Navigate<HomePageViewModel>();

            // The link is opened once; a link with no route is only logged.
            var url = _url;
            _url = null;
            if (!string.IsNullOrEmpty(url))
            {
                try
                {
                    await _navigationService.Navigate(url);
                }
                catch (Exception ex)
                {
                    _mvxLog.ErrorException($"Opening {url} failed", ex);
                }
            }
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            base.ViewDestroy(viewFinishing);

            if (viewFinishing)
            {
                _messenger.Unsubscribe<MainMenuDisplayMessage>(_mainMenuDisplayToken);
                _messenger.Unsubscribe<RefreshMainMenuMessage>(_refreshMainMenuToken);
            }
        }
    }
}
