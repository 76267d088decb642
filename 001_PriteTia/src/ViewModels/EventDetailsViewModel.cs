/*
 * Shows one occurrence of an event: Init stores the summary and occurrence ids, Initialize calls
 * LoadData to fetch the event and pick the occurrence, and the bound properties then derive
 * titles, dates, links and image sizing from SelectedEvent and EventOccurrence. Reminder state
 * lives in app settings under an "Event_Reminders_" key per occurrence id; it is read when loading
 * and on each appearance, and written back only after the API confirms a subscribe or unsubscribe.
 * A messenger subscription taken in the constructor re-raises PushNotificationsEnabled on app
 * resume. Navigation away to share publishes NavigatingExternallyMessage with NavigationStarted
 * true, and ViewAppearing publishes it with false.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using PriteTia.Helpers;
using PriteTia.Interaction;
using PriteTia.Interfaces;
using PriteTia.Messages;
using PriteTia.Models;
using Plugin.Messaging;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PriteTia.ViewModels
{
    public class EventDetailsViewModel : BaseViewModel
    {
        readonly IApiService _apiService;
        readonly ISoundService _soundService;
        readonly ILoadingDialogService _loadingDialogService;
        readonly IUrlService _urlService;
        readonly IPhoneCallTask _phoneCallTask;
        readonly IHelperSettings _helperSettings;
        readonly ILocationService _locationService;
        readonly IMvxLog _mvxLog;
        readonly IAppStateService _appStateService;
        readonly IMvxMessenger _messenger;
        readonly IMvxNavigationService _navigationService;
        /// <summary>
        /// Raised by LoadData when the event or occurrence cannot be shown; the view handles it by
        /// showing a one-button dialog whose callback goes to the home page.
        /// </summary>
        readonly MvxInteraction<DialogInteraction> _dialogInteraction = new MvxInteraction<DialogInteraction>();

        int _eventSummaryId;
        int _eventOccurrenceId;
        Event _selectedEvent;
        EventOccurrence _eventOccurrence;
        /// <summary>
        /// Held so the ApplicationResumedMessage subscription stays alive for the life of this view
        /// model.
        /// </summary>
        readonly MvxSubscriptionToken _applicationResumedToken;
        /// <summary>
        /// Token for the subscription API calls; ViewAppearing swaps in a new source once this one
        /// has been cancelled.
        /// </summary>
        CancellationTokenSource _cts;

        bool _pageIsVisible;

        bool _reminderNotificationsChecked;

        public EventDetailsViewModel(IApiService apiService,
                ISoundService soundService,
                ILoadingDialogService loadingDialogService,
                IUrlService urlService,
                IPhoneCallTask phoneCallTask,
                IHelperSettings helperSettings,
                ILocationService locationService,

                IAppStateService appStateService,
                IMvxMessenger messenger,
                IStatusBarService statusBarService,
                INetworkService networkService,
                IMvxNavigationService navigationService,
                IMvxLog mvxLog)
        : base(statusBarService, networkService, navigationService, mvxLog)
        {
            _soundService = soundService;
            _loadingDialogService = loadingDialogService;
            _apiService = apiService;
            _urlService = urlService;
            _phoneCallTask = phoneCallTask;
            _helperSettings = helperSettings;
            _locationService = locationService;
            _mvxLog = mvxLog;

            _appStateService = appStateService;
            _messenger = messenger;
            _navigationService = navigationService;
            _pageIsVisible = false;

            // Only PushNotificationsEnabled is refreshed on resume, because it is read live from
            // the app state service rather than stored.
            _applicationResumedToken = messenger.Subscribe<ApplicationResumedMessage>((m) => { OnApplicationResumed(); });

            _cts = new CancellationTokenSource();
        }

        public Uri ImageUri
        {
            get
            {
                // Null-conditional chain: any missing link from event to image URL, or an empty
                // URL, means there is no image.
                if (string.IsNullOrEmpty(SelectedEvent?.EventSummary?.CoverImage?.ImageUrl))
                {
                    return null;
                }

                return new Uri(SelectedEvent.EventSummary.CoverImage.ImageUrl);
            }
        }

        void OnApplicationResumed()
        {
            RaisePropertyChanged(() => PushNotificationsEnabled);
        }

        public double AspectRatio
        {
            get
            {
                // With no image the ratio is never read from the cover, so 1.0 is returned; when
                // ShowImage is true, ImageUri has already proved the event, summary and cover
                // image are present.
                if (!ShowImage)
                {
                    return 1.0d;
                }

                return SelectedEvent.EventSummary.CoverImage.AspectRatio;
            }
        }

        public IMvxInteraction<DialogInteraction> DialogInteraction
        {
            get { return _dialogInteraction; }
        }

        public bool PushNotificationsEnabled
        {
            // Not cached; each read asks the service again, which is why a resume only needs to
            // raise the change.
            get { return _appStateService.CheckIfNotificationsEnabled(); }
        }

        public bool PageIsVisible
        {
            get { return _pageIsVisible; }
            set { Set(ref _pageIsVisible, value); }
        }

        public Event SelectedEvent
        {
            get { return _selectedEvent; }
            set { Set(ref _selectedEvent, value); }
        }

        public EventOccurrence EventOccurrence
        {
            get { return _eventOccurrence; }
            set { Set(ref _eventOccurrence, value); }
        }

        public bool ShowImage => ImageUri != null;

        public MvxAsyncCommand UpdateEventSubscriptionCommand
        {
            // Each tap asks for the opposite of the current check state, so the command acts as a
            // toggle.
            get { return new MvxAsyncCommand(() => UpdateEventSubscription(!ReminderNotificationsChecked)); }
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();

            // Tells listeners that any external navigation started by sharing has ended now that
            // this page is back on screen.
            _messenger.Publish(new NavigatingExternallyMessage(this) { NavigationStarted = false });

            if (SelectedEvent != null && EventOccurrence != null)
            {
                // Restores the checkbox from the stored value, so a change saved elsewhere is
                // reflected when returning; false when nothing is stored.
                ReminderNotificationsChecked = _helperSettings.AppSettings.GetValueOrDefault
                ("Event_Reminders_" + EventOccurrence.Id, false);
            }

            // A cancelled source would make every later subscription call start cancelled, so it
            // is replaced before reuse.
            if (_cts.IsCancellationRequested)
            {
                _cts = new CancellationTokenSource();
            }
        }

        public async override Task Initialize()
        {
            await base.Initialize();

            // Kept hidden until LoadData has both the event and its occurrence.
            PageIsVisible = false;
            await LoadData();
        }

        public async Task LoadData()
        {
            try
            {
                _loadingDialogService.Show(this);

                SelectedEvent = await _apiService.GetEvent(_eventSummaryId);

                if (SelectedEvent != null)
                {
                    _mvxLog.Debug($"ImageUrl = {ImageUri}");

                    // Picks the occurrence chosen by navigation out of the event's list; the
                    // result is null if that id is not among them.
                    EventOccurrence = SelectedEvent.EventSummary.Occurrences.Find(o => o.Id == _eventOccurrenceId);

                    if (EventOccurrence != null)
                    {
                        // Written to the backing field, so no change notification fires here; the
                        // RaiseAllPropertiesChanged call a few lines on covers it along with every
                        // derived property.
                        _reminderNotificationsChecked = _helperSettings.AppSettings.GetValueOrDefault
                            ($"Event_Reminders_{EventOccurrence.Id}", defaultValue: false);

                        // Hidden before the bulk property refresh so the dialog does not stay over
                        // the now-populated page.
                        _loadingDialogService.Hide(this);
                        await this.RaiseAllPropertiesChanged();
                        PageIsVisible = true;
                    }
                }
            }
            catch (NullReferenceException)
            {
                // A null anywhere in the event's nested data is treated as a missing event;
                // clearing both makes the finally block show the not-found dialog.
                SelectedEvent = null;
                EventOccurrence = null;
            }
            catch (Exception e)
            {
                // Other failures are only logged, but if they leave either value null the finally
                // block still shows the not-found dialog.
                _mvxLog.ErrorException("Failed to get Events", e);
            }
            finally
            {
                // Covers the paths where the try block never reached its own Hide, such as a null
                // event, an unmatched occurrence or an exception.
                if (!_loadingDialogService.HideCalled)
                {
                    _loadingDialogService.Hide(this);
                }

                // Any outcome without both values ends with the page hidden and the user sent home
                // after confirming.
                if (SelectedEvent == null || EventOccurrence == null)
                {
                    PageIsVisible = false;

                    DialogInteraction interaction = new DialogInteraction()
                    {
                        ButtonText = Copy.OK,
                        Title = string.Empty,
                        Message = Copy.TheEventDoesNotExistMessage,
                        Callback = async () => await _navigationService.Navigate<HomePageViewModel>()
                    };

                    _dialogInteraction.Raise(interaction);
                }
            }
        }

        /// <summary>
        /// LoadData reads these two ids, so they must be stored before Initialize runs; until then
        /// both are 0.
        /// </summary>
        public void Init(int eventSummaryId, int eventOccurrenceId)
        {
            _eventSummaryId = eventSummaryId;
            _eventOccurrenceId = eventOccurrenceId;
        }


        public string EventDateString
        {
            get
            {
                if (EventOccurrence == null)
                {
                    return string.Empty;
                }

                return StringHelpers.GetDateString(EventOccurrence.StartDateTime, EventOccurrence.EndDateTime, isEvent: true);
            }
        }

        public string EventTitle
        {
            get => SelectedEvent?.EventSummary?.Name;
        }

        public string EventDescription
        {
            get => SelectedEvent?.EventDescription;
        }

        public string ShortUrl
        {
            get
            {
                // Yields only the scheme and host of the share URL, so path, query and any port
                // are dropped.
                if (SelectedEvent?.ShareUrl == null || string.IsNullOrWhiteSpace(SelectedEvent.ShareUrl))
                {
                    return string.Empty;
                }

                var url = new Uri(SelectedEvent.ShareUrl);

                return url.Scheme + "://" + url.Host;
            }
        }

        public string ShortUrlLabel
        {
            get
            {
                if (SelectedEvent == null)
                {
                    return string.Empty;
                }

                // A label supplied with the event wins; otherwise the shortened URL is shown as
                // the link text.
                if (!string.IsNullOrWhiteSpace(SelectedEvent.ShareUrlLabel))
                {
                    return SelectedEvent.ShareUrlLabel;
                }

                return ShortUrl;
            }
        }

        public bool IsWebsiteVisible { get => SelectedEvent?.ShareUrl != null; }
        public bool IsAddressVisible { get => SelectedEvent?.Address != null; }
        public bool IsPhoneVisible { get => SelectedEvent?.Phone != null; }
        /// <summary>
        /// Lets the web view hand each URL to the URL service, which decides the returned flag.
        /// </summary>
        public Func<string, bool> OnWebViewNavigation { get => (url) => _urlService.HandleUrlOpen(url); }

        public IMvxAsyncCommand DisabledNotificationTappedCommand
        {
            get { return new MvxAsyncCommand(_appStateService.PromptPushNotificationsPermissions); }
        }

        public ICommand AddressClickedCommand
        {
            get
            {
                return new Command((o) =>
                {
                    _soundService.KeyboardClick();

                    if (SelectedEvent == null)
                    {
                        return;
                    }

                    // Converts the event's address into a maps place URL and opens it through the
                    // same URL service as other links.
                    _urlService.HandleUrlOpen(_locationService.GetGoogleAddressPlaceUrl(SelectedEvent.Address).AbsoluteUri);
                });
            }
        }

        public ICommand PhoneNumberClickedCommand
        {
            get
            {
                return new Command((o) =>
                {
                    _soundService.KeyboardClick();
                    if (SelectedEvent == null)
                    {
                        return;
                    }

                    // The key click sounds even when the device cannot place calls; only the call
                    // itself is skipped.
                    if (_phoneCallTask.CanMakePhoneCall)
                    {
                        _phoneCallTask.MakePhoneCall(SelectedEvent.Phone, SelectedEvent.EventSummary.Name);
                    }
                });
            }
        }

        public ICommand WebsiteClickedCommand
        {
            get
            {
                return new Command((o) =>
                {
                    _soundService.KeyboardClick();

                    if (string.IsNullOrEmpty(SelectedEvent?.ShareUrl))
                    {
                        return;
                    }

                    _urlService.HandleUrlOpen(SelectedEvent.ShareUrl);
                });
            }
        }

        public string AddToCalendarText
        {
            get { return Copy.AddToCalendarText.CapitalizeOnAndroid(); }
        }

        public bool ReminderNotificationsChecked
        {
            get { return _reminderNotificationsChecked; }
            set { Set(ref _reminderNotificationsChecked, value); }
        }

        /// <summary>
        /// Updates the checkbox optimistically, then calls the API; if the call reports failure the
        /// checkbox is flipped back and false is returned, so settings and app state are only
        /// touched on success. For example, with the box unchecked a tap passes true, shows it
        /// checked, and a failed post turns it back to unchecked.
        /// </summary>
        public async Task<bool> UpdateEventSubscription(bool subscribed)
        {
            if (EventOccurrence == null)
            {
                return false;
            }

            ReminderNotificationsChecked = subscribed;

            var success = false;

            if (subscribed)
            {
                success = await _apiService.PostEventSubscription(EventOccurrence.Id, _cts.Token);
            }
            else
            {
                success = await _apiService.DeleteEventSubscription(EventOccurrence.Id, _cts.Token);
            }

            if (!success)
            {
                ReminderNotificationsChecked = !subscribed;
                return false;
            }

            // Same key format that LoadData and ViewAppearing read, so the saved state survives
            // leaving the page.
            _helperSettings.AppSettings.AddOrUpdateValue($"Event_Reminders_{EventOccurrence.Id}", subscribed);

            // Records the changed occurrence in shared app state for other screens to pick up.
            _appStateService.UpdatedEventNotificationOccurrence = EventOccurrence;

            return true;
        }

        public IMvxAsyncCommand ShareToolbarCommand
        {
            get { return new MvxAsyncCommand(ShareToolbarSelected); }
        }

        async Task ShareToolbarSelected()
        {
            // The page width is used as the x position of the share popover anchor.
            var xMax = Application.Current.MainPage.Width;

            var navigationBarHeight = App.NavigationBarHeight;

            var request = new ShareTextRequest
            {
                Text = EventTitle,
                Subject = EventTitle,
                Uri = SelectedEvent.ShareUrl,
                Title = Copy.ShareArticle,
                PresentationSourceBounds = (DeviceInfo.Platform == DevicePlatform.iOS && DeviceInfo.Idiom == DeviceIdiom.Tablet)
                    ? new System.Drawing.Rectangle((int)xMax, navigationBarHeight, 0, 0)
                    : System.Drawing.Rectangle.Empty
            };

            // Published before the share sheet opens; ViewAppearing publishes the matching end
            // message when the page returns.
            _messenger.Publish(new NavigatingExternallyMessage(this) { NavigationStarted = true });

            await Share.RequestAsync(request);
        }
    }
}
