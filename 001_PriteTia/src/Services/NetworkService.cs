/*
 * Watches connectivity, opens the offline screen when internet access is lost, and publishes a
 * close message when it returns. AppOfflineShown in shared settings stops the screen opening twice
 * and is reset to false on construction. The offline screen opens only after AppOfflineRequired
 * has been set to true, and CheckNetworkAndNavigate runs the same check on demand.
 */
using PriteTia.Helpers;
using PriteTia.Interfaces;
using PriteTia.Messages;
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using PriteTia.ViewModels;
using Xamarin.Essentials;

namespace PriteTia.Services
{
    public class NetworkService : INetworkService
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IMvxMessenger _mvxMessenger;
        private readonly IHelperSettings _helperSettings;

        public NetworkService(IMvxNavigationService navigationService, IMvxMessenger mvxMessenger, IHelperSettings helperSettings)
        {
            _navigationService = navigationService;
            _mvxMessenger = mvxMessenger;
            _helperSettings = helperSettings;

            _helperSettings.AppOfflineShown = false;

            Connectivity.ConnectivityChanged += ConnectivityOnConnectivityChanged;
        }

        private void ConnectivityOnConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // The check runs on a thread-pool task that is not awaited, so the event handler
            // returns at once.
            Task.Run(async () =>
            {
                await NavigateToOffline(e.NetworkAccess == NetworkAccess.Internet);
            });
        }

        private async Task NavigateToOffline(bool isConnected)
        {
            // Only NetworkAccess.Internet counts as connected, so Local or ConstrainedInternet
            // access also counts as offline.
            if (!isConnected && AppOfflineRequired && !_helperSettings.AppOfflineShown)
            {
                _helperSettings.AppOfflineShown = true;
                await _navigationService.Navigate<AppOfflineViewModel>();
            }
            else if (isConnected && _helperSettings.AppOfflineShown)
            {
                _helperSettings.AppOfflineShown = false;
                _mvxMessenger.Publish(new CloseAppOfflineMessage(this));
            }
        }

        /// <summary>
        /// Defaults to false, so losing the connection does nothing until this is set.
        /// </summary>
        public bool AppOfflineRequired { private get; set; } = false;

        public async Task CheckNetworkAndNavigate()
        {
            var isConnected = Connectivity.NetworkAccess == NetworkAccess.Internet;
            await NavigateToOffline(isConnected);
        }
    }
}
