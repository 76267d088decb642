/*
 * Chooses the app's first screen at launch. With internet access, it may start background API
 * calls to set up a session or refresh the push token registration, without waiting for them. It
 * then routes to onboarding if that hasn't been viewed, or else to the master-detail page, passing
 * along any stored navigation URL. Without internet it goes straight to the master-detail page.
 * Exceptions thrown on the calling thread are wrapped and rethrown.
 */
using System;
using MvvmCross.Exceptions;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using PriteTia.Interfaces;
using PriteTia.Models;
using PriteTia.ViewModels;
using Xamarin.Essentials;

namespace PriteTia
{
    public class CustomAppStart : MvxAppStart
    {
        private readonly IHelperSettings _helperSettings;
        private readonly IApiService _apiService;
        private readonly IMvxLog _mvxLog;

        /// <summary>
        /// The container supplies these arguments; the app and navigation service go to
        /// MvxAppStart.
        /// </summary>
        public CustomAppStart(IMvxApplication app, IMvxNavigationService navigationService, IHelperSettings helperSettings, IApiService apiService, IMvxLog mvxLog) : base(app, navigationService)

        {
            _helperSettings = helperSettings;
            _apiService = apiService;
            _mvxLog = mvxLog;
        }

        /// <summary>
        /// Returns the navigation task to the framework; the background API tasks started here are
        /// not part of it.
        /// </summary>
        protected override System.Threading.Tasks.Task NavigateToFirstViewModel(object hint = null)
        {
            /*
             * Instead of simply loading your first view model, you have the opportunity to perform checks to see if your
             * application is connected to the internet or not and then adjust the flow accordingly.
             */
            try
            {
                _mvxLog.Debug($"App Start");
                // Cleared on every launch, before the connectivity check.
                _helperSettings.AppOfflineShown = false;

                // Only NetworkAccess.Internet counts as online; Local, ConstrainedInternet, None
                // and Unknown all fall through to the plain master-detail navigation at the end.
                var current = Connectivity.NetworkAccess;

                if (current == NetworkAccess.Internet)
                {
                    // With no DeviceKey stored, SetupSession is started on a background task and
                    // not awaited, so navigation goes on without it.
                    if (string.IsNullOrEmpty(_helperSettings.DeviceKey))
                    {
                        _mvxLog.Debug($"Call SetupSession");
                        try
                        {
                            System.Threading.Tasks.Task.Run(async () =>
                            {
                                try
                                {
                                    await _apiService.SetupSession();
                                }catch(Exception ex)
                                {
                                    _mvxLog.Error(ex.ToLongString());
                                    throw ex;
                                }
                            }).ConfigureAwait(false);
                        }
                        catch (Exception)
                        {
                            return NavigationService.Navigate<ErrorPageViewModel>();
                        }
                    }

                    // DeviceKey is checked again here, but the setup call above may still be
                    // running, so a key it stores may not be visible yet and this step is then
                    // skipped on this launch.
                    if (!string.IsNullOrEmpty(_helperSettings.DeviceKey) && string.IsNullOrEmpty(_helperSettings.PushTokenRegistration))
                    {
                        _mvxLog.Debug($"Call PatchSessionUpdatePushToken");
                        var taskCompletionSourcePatchSession = new System.Threading.Tasks.TaskCompletionSource<Session>();

                        // Runs in the background and is not awaited; errors are logged inside the
                        // task.
                        System.Threading.Tasks.Task.Run(async () =>
                        {
                            try
                            {
                                var session = await _apiService.PatchSessionUpdatePushToken(null);
                                taskCompletionSourcePatchSession.SetResult(session);
                            }catch(Exception ex)
                            {
                                _mvxLog.Error(ex.ToLongString());
                            }
                        });
                        
                    }

                    // The date is stored as text, and DateTime.Parse reads it with the current
                    // culture; text it can't parse throws, and the outer catch wraps that.
                    if (!string.IsNullOrEmpty(_helperSettings.PushTokenRegistrationDate))
                    {
                        var regDate = DateTime.Parse(_helperSettings.PushTokenRegistrationDate);
                        // Refreshes only on Android and only when the stored date is more than
                        // seven days old: a date eight days ago passes, one six days ago does not.
                        if (regDate < DateTime.Now.AddDays(-7) && DeviceInfo.Platform == DevicePlatform.Android)
                        {
                            _mvxLog.Debug($"Token check is too old, requesting current token: {_helperSettings.PushTokenRegistrationDate}");
                            var taskCompletionSourcePatchSession = new System.Threading.Tasks.TaskCompletionSource<Session>();
                            
                            System.Threading.Tasks.Task.Run(async () =>
                            {
                                try
                                {
                                    var session = await _apiService.PatchSessionUpdatePushToken(null);
                                    taskCompletionSourcePatchSession.SetResult(session);
                                }catch(Exception ex)
                                {
                                    _mvxLog.Error(ex.ToLongString());
                                }
                            });
                            
                        }
                    }

                    // Onboarding comes before any pending navigation URL, which stays stored
                    // because it is read and cleared only below.
                    if (!_helperSettings.OnboardingViewed)
                        return NavigationService.Navigate<OnBoardingViewModel>();


                    // The URL is read and then cleared at once, so a stored URL serves only this
                    // launch.
                    var url = _helperSettings.AppSettings.GetValueOrDefault("NavigationURL", string.Empty);
                    _helperSettings.AppSettings.AddOrUpdateValue("NavigationURL", string.Empty);

                    if (!string.IsNullOrEmpty(url))
                    {
                        // The URL goes to MasterDetailViewModel as its navigation parameter.
                        return NavigationService.Navigate<MasterDetailViewModel, string>(url);
                    }
                    else
                    {
                        return NavigationService.Navigate<MasterDetailViewModel>();
                    }

                }

                // Reached when the device has no internet access.
                return NavigationService.Navigate<MasterDetailViewModel>();

            }
            catch (Exception e)
            {
                // The exception is wrapped in an MvvmCross exception whose message includes its
                // long string form.
                throw e.MvxWrap("Problem navigating to ViewModel " + e.ToLongString());
            }
        }
    }
}
