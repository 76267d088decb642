/*
 * Provides a shared base for MvvmCross view models that tracks a loading flag, guards navigation
 * against repeats and checks on each appearance that a device session exists. When a view appears,
 * the base waits for any device-key load in progress. If no key exists it asks the API to set up a
 * session, and if there is still no key it sends the user to the error page. NavigateImpl sets
 * IsLoading under a per-screen mutex, so a second navigation is dropped until ViewAppearing clears
 * the flag. The non-generic subclass serves screens that take no typed parameter.
 */
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Presenters.Hints;
using MvvmCross.ViewModels;
using PriteTia.Helpers;
using PriteTia.Interfaces;
using System;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PriteTia.ViewModels
{
    public class BaseViewModel<TInput, TOutput> : MvxViewModel<TInput, TOutput>, ILoadAware
    {
        private readonly IStatusBarService _statusBarService;
        private readonly INetworkService _networkService;
        private readonly IMvxNavigationService _navigationService;
        private readonly IMvxLog _mvxLog;
        /// <summary>
        /// When false, IsOfflineNeeded and ViewAppeared leave the network service untouched.
        /// </summary>
        private readonly bool _usesNetworkAvailability;

        /// <summary>
        /// One per screen, so disposing it when that screen goes affects no other screen.
        /// </summary>
        private readonly Mutex _navigationMutex = new Mutex();
        private bool _isLoading;

        /// <summary>
        /// Reads an OnPlatform&lt;Color&gt; resource and converts it to the current platform's
        /// Color; a resource of any other type makes the cast throw.
        /// </summary>
        protected virtual Color StatusBarColor => (Color)(OnPlatform<Color>)ResourceHelper.GetResourceValue("StatusBarBackgroundColor");

        public BaseViewModel(IStatusBarService statusBarService, INetworkService networkService, IMvxNavigationService navigationService, IMvxLog mvxLog, bool usesNetworkAvailability = true)
        {
            _statusBarService = statusBarService;
            _networkService = networkService;
            _navigationService = navigationService;
            _mvxLog = mvxLog;
            _usesNetworkAvailability = usesNetworkAvailability;
            // Must follow the assignment of _usesNetworkAvailability, because the setter reads
            // that flag to decide whether to forward to the network service.
            IsOfflineNeeded = true;
            
        }

        public override void Prepare(TInput parameter)
        {
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            base.ViewDestroy(viewFinishing);

            if (viewFinishing)
            {
                // The mutex is this screen's own, so no other screen's NavigateImpl is affected.
                _navigationMutex?.Dispose();
            }
        }

        public override async void ViewAppearing()
        {
            base.ViewAppearing();

            _mvxLog.Debug($"ViewModel {GetType().FullName} is appearing");

            // Clearing the flag here reopens NavigateImpl, which set it before navigating away
            // from this screen.
            IsLoading = false;
            // The check is skipped for these two types by name; ErrorPageViewModel is the redirect
            // target, so checking there would navigate to it again.
            if (GetType().Name != "OnBoardingViewModel" && GetType().Name != "ErrorPageViewModel")
            {

                await EnsureSessionSetupComplete(doRedirectToErrorPage: true);
            }
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            if (_usesNetworkAvailability)
            {
                // Only screens built with usesNetworkAvailability true ask the network service to
                // check connectivity once they have appeared.
                _networkService.CheckNetworkAndNavigate();
            }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            set { Set(ref _isLoading, value); }
        }

        /// <summary>
        /// Write-only: the value goes straight to the network service's AppOfflineRequired and
        /// nothing is stored here.
        /// </summary>
        public bool IsOfflineNeeded
        {
            set
            {
                if (_usesNetworkAvailability)
                {
                    _networkService.AppOfflineRequired = value;
                }
            }
        }

        protected async Task NavigateToRoot(bool animated = false)
        {
            await _navigationService.ChangePresentation(new MvxPopToRootPresentationHint(animated));
        }

        /// <summary>
        /// Runs execute at most once per loading cycle. If IsLoading is already true the call
        /// returns without running it; otherwise it sets IsLoading and leaves it set, so repeated
        /// taps are dropped until something such as ViewAppearing clears the flag.
        /// </summary>
        protected async Task NavigateImpl(Func<Task> execute)
        {
            try
            {
                _mvxLog.Debug("{0} is requesting the mutex", execute.Method.Name);
                _navigationMutex.WaitOne();
                _mvxLog.Debug("{0} has entered the protected area", execute.Method.Name);

                if (IsLoading)
                {
                    // Released here too, as the other path does, so no later wait blocks.
                    _navigationMutex.ReleaseMutex();
                    return;
                }
                else
                {
                    IsLoading = true;
                }

                if (Device.RuntimePlatform == Device.Android)
                {
                    //This is a hack. Android isn't ready when the backbutton is pressed
                    await Task.Delay(200);
                    _mvxLog.Debug("{0} is leaving the protected area", execute.Method.Name);                  
                }

                _navigationMutex.ReleaseMutex();
                _mvxLog.Debug("{0} has released the mutex", execute.Method.Name);
            }
            catch { }
            await execute();
        }

        /// <summary>
        /// Covers instances whose view never finished, where ViewDestroy did not dispose the mutex.
        /// </summary>
        ~BaseViewModel()
        {
            _navigationMutex.Dispose();
        }

        /// <summary>
        /// Compares with object.Equals; when the values are equal, nothing is assigned, no change
        /// is raised and false is returned.
        /// </summary>
        protected bool Set<T>(ref T field, T newValue, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (Equals(field, newValue))
                return false;

            field = newValue;
            RaisePropertyChanged(propertyName);

            return true;
        }

        /// <summary>
        /// Uses the same comparison as Set above, but with raisePropertyChanged false the field is
        /// updated silently while true is still returned.
        /// </summary>
        protected bool Set<T>(ref T field, T newValue, bool raisePropertyChanged, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (Equals(field, newValue))
                return false;

            field = newValue;
            if (raisePropertyChanged)
                RaisePropertyChanged(propertyName);
            return true;
        }


        /// <summary>
        /// newValue is ignored; only a change notification for the calling member's name is raised.
        /// </summary>
        protected void Notify<T>(T newValue, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// Acts only when the stored device key is null, empty or whitespace; otherwise it returns
        /// at once.
        /// </summary>
        public async Task EnsureSessionSetupComplete(bool doRedirectToErrorPage = true)
        {
            var helperSettings = MvvmCross.Mvx.IoCProvider.Resolve<IHelperSettings>();

            if (string.IsNullOrWhiteSpace(helperSettings.DeviceKey))
            {
                IsLoading = true;
                int elapsedWaitMilliseconds = 0;
                // The loop polls every 500 ms while a key load is running, for at most 12000 ms,
                // which is 24 rounds of 500.
                double totalWaitMilliseconds = TimeSpan.FromSeconds(12).TotalMilliseconds;

                while (helperSettings.LoadingDeviceKey && elapsedWaitMilliseconds < totalWaitMilliseconds)
                {
                    elapsedWaitMilliseconds += 500;
                    _mvxLog.Debug($"{nameof(EnsureSessionSetupComplete)}: Waiting - LoadingDeviceKey: {helperSettings.LoadingDeviceKey}; Elapsed Time: {elapsedWaitMilliseconds}");

                    await Task.Delay(500);
                }

                // SetupSession is called only when no load is running and the key is still empty;
                // elapsed never exceeds 12000, so the time check passes even after a full wait.
                if (string.IsNullOrEmpty(helperSettings.DeviceKey) && !helperSettings.LoadingDeviceKey && elapsedWaitMilliseconds <= totalWaitMilliseconds)
                {
                    _mvxLog.Debug($"{nameof(EnsureSessionSetupComplete)}: Calling SetupSession - LoadingDeviceKey: {helperSettings.LoadingDeviceKey}; Elapsed Time: {elapsedWaitMilliseconds}");

                    var apiService = MvvmCross.Mvx.IoCProvider.Resolve<IApiService>();
                    await apiService.SetupSession();
                    // Forces the redirect below if SetupSession leaves the key empty, even when
                    // the caller passed false.
                    doRedirectToErrorPage = true;
                }

                IsLoading = false;

                if (string.IsNullOrEmpty(helperSettings.DeviceKey) && doRedirectToErrorPage)
                {
                    _mvxLog.Debug($"{nameof(EnsureSessionSetupComplete)}: redirecting to ErrorPageViewModel - no device key");

                    // Goes through NavigateImpl, so the redirect is dropped if IsLoading has been
                    // set again meanwhile.
                    await NavigateImpl(async () =>
                    {
                        await _navigationService.Navigate<ErrorPageViewModel, bool>(true);
                    });
                }
            }
        }
    }

    /// <summary>
    /// Non-generic variant for screens with no typed parameter or result; the shorter constructor
    /// turns network availability handling on.
    /// </summary>
    public class BaseViewModel : BaseViewModel<Object, Object>
    {
        public BaseViewModel(IStatusBarService statusBarService, INetworkService networkService, IMvxNavigationService navigationService, IMvxLog mvxLog) : base(statusBarService, networkService, navigationService, mvxLog, true)
        {
        }

        public BaseViewModel(IStatusBarService statusBarService, INetworkService networkService, IMvxNavigationService navigationService, IMvxLog mvxLog, bool usesNetworkAvailability) : base(statusBarService, networkService, navigationService, mvxLog, usesNetworkAvailability)
        {
        }
    }
}
