/*
 * Backs the app's side menu. It exposes version, build and environment labels, plus commands that
 * either close the menu and navigate to an in-app page or open a fixed external web address. Every
 * external-link path goes through OpenUrl, whether it starts from a menu command here or from an
 * OpenUrlMessage published elsewhere. OpenUrl asks the menu to close by publishing a
 * MainMenuDisplayMessage, records an analytics event, and then opens the page on the main thread.
 * The message subscription is taken in the constructor and released when the view disappears.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using MvvmCross.Plugin.WebBrowser;
using Microsoft.AppCenter.Analytics;
using Xamarin.Forms;
using PriteTia.Helpers;
using PriteTia.Messages;
using PriteTia.Models;
using PriteTia.Interfaces;

namespace PriteTia.ViewModels
{
    public class MasterViewModel : BaseViewModel
    {
        private readonly IMvxMessenger _messenger;
        private readonly IMvxWebBrowserTask _webBrowserTask;
        private readonly IHelperSettings _helperSettings;
        private readonly IMvxNavigationService _navigationService;
        /// <summary>
        /// Token for the OpenUrlMessage subscription; ViewDisappeared needs it to unsubscribe.
        /// </summary>
        private readonly MvxSubscriptionToken _openUrlToken;

        public MasterViewModel(IMvxMessenger messenger, IHelperSettings helperSettings, IMvxWebBrowserTask webBrowserTask, IStatusBarService statusBarService, INetworkService networkService, IMvxNavigationService navigationService, IMvxLog mvxLog, IAppVersion appVersion,IAppSettings appSettings) : base(statusBarService, networkService, navigationService, mvxLog, false)
        {
            _messenger = messenger;
            _helperSettings = helperSettings;
            _webBrowserTask = webBrowserTask;
            _navigationService = navigationService;

            // Missing version or build values become empty strings, so bound labels never receive
            // null.
            Version = appVersion.GetVersion() ??"";
            Build = appVersion.GetBuild() ?? "";
            Environment = appSettings.EnvironmentName;

            // The handler runs on a thread-pool thread, so OpenUrl cannot assume it is on the UI
            // thread; the browser call inside it is marshalled back explicitly.
            _openUrlToken = _messenger.SubscribeOnThreadPoolThread<OpenUrlMessage>((message) =>
            {
                OpenUrl(message.Url);
            });
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();
        }

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            // The subscription is made only in the constructor, and ViewAppearing does not renew
            // it, so after the first disappearance this instance no longer handles
            // OpenUrlMessages.
            _messenger.Unsubscribe<OpenUrlMessage>(_openUrlToken);
        }

        /// <summary>
        /// Closing the menu and logging the event run on a background task before the page opens.
        /// That task is started but not awaited, so this method returns, and IsLoading is set back
        /// to false, before the browser opens.
        /// </summary>
        private void OpenUrl(string url)
        {
            IsLoading = true;
            Task.Run(async () =>
            {
                CloseMainMenu();
                // The URL is appended to the event name, so each distinct address is recorded
                // under its own event name.
                Analytics.TrackEvent("External link clicked: "+url);
                // Short pause between publishing the close-menu message and showing the page.
                await Task.Delay(50);
                // ShowWebPage is dispatched to the main thread because this code runs on a pool
                // thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    _webBrowserTask.ShowWebPage(url);
                });
            });
            IsLoading = false;
        }

        /// <summary>
        /// Only publishes a request to hide the menu; the view model does not hide it itself, and
        /// it relies on a subscriber to MainMenuDisplayMessage.
        /// </summary>
        private void CloseMainMenu()
        {
            _messenger.Publish(new MainMenuDisplayMessage(this) { DisplayMainMenu = false });
        }

        /// <summary>
        /// Plain auto-properties with no change notification; they are set once in the constructor.
        /// </summary>
        public string Version { get; set; }
        public string Build { get; set; }

        public bool ShowEnvironmentName
        {
            get
            {
                // True only when an environment name is present and is not exactly "Production".
                // The comparison is ordinal and case-sensitive, so "Staging" or "production" show
                // the name, while null, whitespace or "Production" hide it.
                return !string.IsNullOrWhiteSpace(Environment) && !Environment.Equals("Production");
            }
        }
        public string Environment { get; set; }

        /// <summary>
        /// Each read of a command property builds a new command object. Home navigates straight to
        /// HomePageViewModel after closing the menu, while the feedback, notification settings and
        /// settings commands first await NavigateToRoot(false) before navigating.
        /// </summary>
        public IMvxAsyncCommand HomePageCommand
        {
            get
            {
                return new MvxAsyncCommand(async () =>
                {
                    await NavigateImpl(async () =>
                    {
                        CloseMainMenu();
                        await _navigationService.Navigate<HomePageViewModel>();
                        IsLoading = false;
                    });
                });
            }
        }

        public IMvxAsyncCommand FeedbackCommand
        {
            get
            {
                return new MvxAsyncCommand(async () =>
                {
                    await NavigateImpl(async () =>
                    {
                        CloseMainMenu();
                        await NavigateToRoot(false);
                        await _navigationService.Navigate<FeedbackPageViewModel>();
                        IsLoading = false;
                    });
                });
            }
        }

        public IMvxCommand NotificationSettingsCommand
        {
            get
            {
                return new MvxAsyncCommand(async () =>
                {
                    await NavigateImpl(async () =>
                    {
                        CloseMainMenu();
                        await NavigateToRoot(false);
                        await _navigationService.Navigate<NotificationsSettingsPageViewModel>();
                        IsLoading = false;
                    });
                });
            }
        }

        public IMvxCommand SettingsCommand
        {
            get
            {
                return new MvxAsyncCommand(async () =>
                {
                    await NavigateImpl(async () =>
                    {
                        CloseMainMenu();
                        await NavigateToRoot(false);
                        await _navigationService.Navigate<SettingsPageViewModel>();
                        IsLoading = false;
                    });
                });
            }
        }

        /// <summary>
        /// Each link command wraps OpenUrl with one fixed address, so all of them share its
        /// close-menu, analytics and main-thread behaviour. Adding a link means adding another
        /// property of this form.
        /// </summary>
        public IMvxCommand AirportCommand
        {
            get
            {
                return new MvxCommand(() => OpenUrl("https://www.council.example/_app/hamburger-menu/arrivals-departures"));
            }
        }

        public IMvxCommand CACCommand
        {
            get
            {
                return new MvxCommand(() => OpenUrl("https://www.council.example/_app/hamburger-menu/arts-and-culture-map"));
            }
        }

        public IMvxCommand CouncilCommand
        {
            get
            {
                return new MvxCommand(() => OpenUrl("https://www.council.example/"));
            }
        }

        public IMvxCommand DisasterCommand
        {
            get
            {
                return new MvxCommand(() => OpenUrl("https://www.council.example/_app/hamburger-menu/disaster-information"));
            }
        }

        public IMvxCommand CyclingandWalkingCommand
        {
            get
            {
                return new MvxCommand(() => OpenUrl("https://www.council.example/_app/hamburger-menu/cycling-and-walking"));
            }
        }

        public IMvxCommand ParkingCommand
        {
            get
            {
                return new MvxCommand(() => OpenUrl("https://www.council.example/_app/hamburger-menu/free-parking"));
            }
        }

        public IMvxCommand BeachReportCommand
        {
            get
            {
                return new MvxCommand(() => OpenUrl("https://www.council.example/_app/hamburger-menu/beach-reports"));
            }
        }

        public IMvxCommand BookPublicSpaceCommand
        {
            get
            {
                return new MvxCommand(() => OpenUrl("https://www.council.example/_app/hamburger-menu/booking-of-public-spaces"));
            }
        }

        public IMvxCommand PetCommand
        {
            get
            {
                return new MvxCommand(() => OpenUrl("https://www.council.example/_app/hamburger-menu/impounded-pets"));
            }
        }

        public IMvxCommand JobsCommand
        {
            get
            {
                return new MvxCommand(() => OpenUrl("https://www.council.example/_app/hamburger-menu/jobs-at-council"));
            }
        }

        public IMvxCommand WeatherCommand
        {
            get
            {
                return new MvxCommand(() => OpenUrl("https://www.council.example/_app/hamburger-menu/weather"));
            }
        }

        public IMvxCommand LibraryCommand
        {
            get
            {
                return new MvxCommand(() => OpenUrl("https://www.council.example/_app/hamburger-menu/elibrary"));
            }
        }

        public IMvxCommand PrivacyCommand
        {
            get
            {
                return new MvxCommand(() => OpenUrl("https://www.council.example/_app/hamburger-menu/app-privacy"));
            }
        }

        public IMvxCommand MayorCouncillorsCommand
        {
            get
            {
                return new MvxCommand(() => OpenUrl("https://www.council.example/_app/hamburger-menu/mayors-and-councillors"));
            }
        }

        public IMvxCommand PublicTransportCommand
        {
            get
            {
                return new MvxCommand(() => OpenUrl("https://www.council.example/_app/hamburger-menu/public-transport"));
            }
        }

        public IMvxCommand RegisterDogCommand
        {
            get
            {
                return new MvxCommand(() => OpenUrl("https://www.council.example/_app/hamburger-menu/register-your-dog"));
            }
        }

        public IMvxCommand VibranceCommand
        {
            get
            {
                return new MvxCommand(() => OpenUrl("https://www.council.example/_app/hamburger-menu/vibrance-magazine"));
            }
        }
    }
}
