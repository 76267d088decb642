/*
 * A view model for the offline screen that leaves it once internet access is back. A close
 * message, an app-resumed message (subscribed only when nothing else listens for it) and the retry
 * command all call CloseAppOfflinePage. That method acts only when Connectivity reports Internet.
 * It pops the Forms navigation stack passed in through SetNavigation, or navigates to
 * MasterDetailViewModel when that stack is missing or empty. ViewDisappearing clears the shown
 * flag, ends both subscriptions and hides the loading dialog.
 */
using System;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using PriteTia.Interfaces;
using PriteTia.Messages;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PriteTia.ViewModels
{
    public class AppOfflineViewModel : BaseViewModel
    {
        private readonly MvxSubscriptionToken _appOfflineSubscriptionToken;
        private readonly MvxSubscriptionToken _applicationResumedSubscriptionToken;
        private INavigation _navigation;
        private readonly IMvxMessenger _mvxMessenger;
        private readonly IHelperSettings _helperSettings;
        private readonly IMvxNavigationService _navigationService;
        public AppOfflineViewModel(IMvxMessenger mvxMessenger,IHelperSettings helperSettings,IStatusBarService statusBarService, INetworkService networkService, IMvxNavigationService navigationService, IMvxLog mvxLog)
            : base(statusBarService, networkService, navigationService, mvxLog, false)
        {
            _mvxMessenger = mvxMessenger;
            _helperSettings = helperSettings;
            _navigationService = navigationService;

            // The token is kept so ViewDisappearing can unsubscribe this handler.
            _appOfflineSubscriptionToken = _mvxMessenger
                .Subscribe<CloseAppOfflineMessage>((message) =>
                {
                    CloseAppOfflinePage();
                });

            // The resumed subscription is added only if none exists; its token is kept so it ends
            // when this view disappears.
            if (!_mvxMessenger.HasSubscriptionsFor<ApplicationResumedMessage>())
            {
                _applicationResumedSubscriptionToken = _mvxMessenger.Subscribe<ApplicationResumedMessage>((message) =>
                {
                    CloseAppOfflinePage();

                });
            }
        }

        /// <summary>
        /// Until this is called, a close takes the MasterDetailViewModel route instead of popping.
        /// </summary>
        internal void SetNavigation(INavigation navigation)
        {
            _navigation = navigation;
        }



        void CloseAppOfflinePage()
        {
            // While offline nothing happens, so the page stays up.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // The condition is also true when _navigation or its stack is null, because a
                    // null Count compared with 0 is false.
                    if (!(_navigation?.NavigationStack?.Count > 0))
                    {
                        await _navigationService.Navigate<MasterDetailViewModel>();
                    }
                    else
                    {
                        await _navigation.PopAsync();
                    }
                });
            }
        }

        public override void ViewDisappearing()
        {
            // Marks the offline page as no longer shown in the shared settings.
            _helperSettings.AppOfflineShown = false;
            _mvxMessenger.Unsubscribe<CloseAppOfflineMessage>(_appOfflineSubscriptionToken);
            // No token when another screen already listened for resumes; disposing one unsubscribes it.
            _applicationResumedSubscriptionToken?.Dispose();
            Mvx.IoCProvider?.Resolve<ILoadingDialogService>()?.Hide(this);
            base.ViewDisappearing();
        }

        /// <summary>
        /// Each read of the property builds a new command.
        /// </summary>
        public IMvxCommand RetryCommand => new MvxCommand(CheckConnectivity);

        async void
            CheckConnectivity()
        {
            // The dialog is hidden 300 ms later whether or not the connection is back.
            Mvx.IoCProvider?.Resolve<ILoadingDialogService>()?.Show(this);

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                CloseAppOfflinePage();
            }

            await System.Threading.Tasks.Task.Delay(300);
            Mvx.IoCProvider?.Resolve<ILoadingDialogService>()?.Hide(this);
        }
    }
}
