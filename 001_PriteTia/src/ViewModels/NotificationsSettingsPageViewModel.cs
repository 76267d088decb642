/*
 * Lets the user choose which notification topics to receive and, when not opened with the Done
 * button, lists past notifications that can be opened. Toggle values start from the stored
 * preferences. Once the view has appeared, each toggle change goes through PropertyChangedHandler.
 * There, after NotificationsViewed is set, the topic is posted or deleted on the server, the
 * toggle is rolled back on failure, and the resulting value is stored. The Done command instead
 * sends the whole topic list in one request, stores the topics the server returns, marks
 * notifications as viewed, and navigates on. A cancellation source shared by the per-topic calls
 * is cancelled when the view disappears and replaced when it appears again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using PriteTia.Interfaces;
using PriteTia.Models;
using Xamarin.Essentials;
using PriteTia.Helpers;
using PriteTia.Messages;

namespace PriteTia.ViewModels
{
	public class NotificationsSettingsPageViewModel : BaseViewModel<(bool DoneVisible, bool NextPageToMyPlace), object>
	{
		/// <summary>
		/// Falls back to an empty string when Copy.NotificationsFor is null.
		/// </summary>
		public string NotificationsForLabelText { get; set; } = Copy.NotificationsFor ?? "";

		private readonly IApiService _apiService;
		private readonly IHelperSettings _helperSettings;
		private readonly IAppStateService _appStateService;
		private readonly ILoadingDialogService _loadingDialogService;
		private CancellationTokenSource _cts;
		private readonly IMvxNavigationService _navigationService;
		private readonly IMvxLog _mvxLog;
		private readonly IUrlService _urlService;

		private bool _finishedLoading;
		private readonly MvxSubscriptionToken _applicationResumedToken;

		Address _selectedAddress;
		bool _jobsAtCouncilChecked;
		bool _binNightReminders;
		bool _waterRestrictionChanges;
		bool _adhocAlertsChecked;
		bool _isDoneVisible;
		bool _nextPageIsMyPlace;

		public NotificationsSettingsPageViewModel(IApiService apiService, IHelperSettings helperSettings, IAppStateService appStateService, IMvxMessenger messenger, IStatusBarService statusBarService, INetworkService networkService, IMvxNavigationService navigationService, IMvxLog mvxLog, IUrlService urlService, ILoadingDialogService loadingDialogService) : base(statusBarService, networkService, navigationService, mvxLog, true)
		{
			_apiService = apiService;
			_helperSettings = helperSettings;
			_appStateService = appStateService;
			_loadingDialogService = loadingDialogService;

			// Backing fields are set directly, so no change events fire; the handler is also not
			// subscribed yet.
			_jobsAtCouncilChecked = _helperSettings.CouncilJobsPreference;
			_binNightReminders = _helperSettings.BinNightPreference;
			_waterRestrictionChanges = _helperSettings.WaterRestrictionPreference;
			_adhocAlertsChecked = _helperSettings.AdhocAlertsPreference;
			_navigationService = navigationService;
			_mvxLog = mvxLog;
			_urlService = urlService;

			UpdateAddress();
			PropertyChanged += PropertyChangedHandler;

			// MvvmCross messenger subscriptions last only while their token is referenced, so the
			// token is kept in a field.
			_applicationResumedToken = messenger.Subscribe<ApplicationResumedMessage>(m => OnApplicationResumed());

			_cts = new CancellationTokenSource();

			NotificationHistoryClickedCommand = new MvxCommand<NotificationHistory>(ExecuteNotificationHistoryClicked, StringHelpers.CanExecuteNotificationHistoryClicked);
		}

		public override async Task Initialize()
		{
			await base.Initialize();

			// Prepare runs before Initialize, so IsDoneVisible already holds the navigation
			// parameter; the Done-button flow skips the history request.
			if (!IsDoneVisible)
			{
				await LoadNotificationHistoryAsync();
			}
		}

		public bool PushNotificationsEnabled => _appStateService.CheckIfNotificationsEnabled();
		/// <summary>
		/// True only with a stored address and a true BinNotificationAvailable flag, which the Done
		/// command sets from the server response.
		/// </summary>
		public bool BinNotificationVisible => _helperSettings.Address != null && _helperSettings.BinNotificationAvailable;
		public List<NotificationHistory> NotificationHistoryItems { get; set; }

		/// <summary>
		/// A null list gives null &gt; 0, which is false, so the history stays hidden until items
		/// load.
		/// </summary>
		public bool NotificationHistoryVisible => !IsDoneVisible && NotificationHistoryItems?.Count > 0;
		/// <summary>
		/// The separator appears only on Android, and only when the history is visible.
		/// </summary>
		public bool NotificationHistorySeparatorVisible => NotificationHistoryVisible && DeviceInfo.Platform == DevicePlatform.Android;

		public IMvxCommand<NotificationHistory> NotificationHistoryClickedCommand { get; }

		public IMvxAsyncCommand DisabledNotificationTappedCommand => new MvxAsyncCommand(_appStateService.PromptPushNotificationsPermissions);

		void OnApplicationResumed()
		{
			// Raising both changes makes bindings call the getters again, so the permission check
			// and bin visibility are re-read after a resume.
			RaisePropertyChanged(() => PushNotificationsEnabled);
			RaisePropertyChanged(() => BinNotificationVisible);
		}

        /// <summary>
        /// Without a parameter the Done button is hidden and NextPageIsMyPlace stays at its default
        /// of false.
        /// </summary>
        public override void Prepare()
        {
            base.Prepare();
			IsDoneVisible = false;
		}

		public override void Prepare((bool DoneVisible, bool NextPageToMyPlace) parameter)
		{
			base.Prepare();
			IsDoneVisible = parameter.DoneVisible;
			NextPageIsMyPlace = parameter.NextPageToMyPlace;
		}

		private async void PropertyChangedHandler(object sender, PropertyChangedEventArgs e)
		{
			// Changes made before the first ViewAppearing, and those made inside RollBack, are
			// ignored here.
			if (!_finishedLoading)
			{
				return;
			}

			switch (e.PropertyName)
			{
				case nameof(JobsAtCouncilChecked):
					// Until NotificationsViewed is true, a toggle is only stored locally; the Done
					// command sends all topics together.
					if (_helperSettings.NotificationsViewed)
					{
						if (!await DoUpdateNotifPrefs("councilJobs", JobsAtCouncilChecked))
						{
							// Rolls the toggle back when the server call fails.
							RollBack(() => JobsAtCouncilChecked = !JobsAtCouncilChecked);
						}
					}

					// After a rollback the property holds the restored value, so the stored
					// preference matches what the switch shows.
					_helperSettings.CouncilJobsPreference = JobsAtCouncilChecked;
					break;
				case nameof(WaterRestrictionChanges):
					if (_helperSettings.NotificationsViewed)
					{
						if (!await DoUpdateNotifPrefs("waterRestrictionChanges", WaterRestrictionChanges))
						{
							RollBack(() => WaterRestrictionChanges = !WaterRestrictionChanges);
						}
					}

					_helperSettings.WaterRestrictionPreference = WaterRestrictionChanges;
					break;
				case nameof(AdhocAlertsChecked):
					if (_helperSettings.NotificationsViewed)
					{
						if (!await DoUpdateNotifPrefs("adhoc", AdhocAlertsChecked))
						{
							RollBack(() => AdhocAlertsChecked = !AdhocAlertsChecked);
						}
					}

					_helperSettings.AdhocAlertsPreference = AdhocAlertsChecked;
					break;
				case nameof(BinNightReminders):
					// The server is called only when the bin option is visible, a home address was
					// set through the Done command, and notifications were viewed.
					if (BinNotificationVisible && _helperSettings.HomeAddressSet && _helperSettings.NotificationsViewed)
					{
						if (!await DoUpdateNotifPrefs("binNight", BinNightReminders))
						{
							RollBack(() => BinNightReminders = !BinNightReminders);
						}
					}

					// The stored bin preference is false whenever the bin option is hidden,
					// whatever the toggle says.
					_helperSettings.BinNightPreference = BinNotificationVisible && BinNightReminders;
					break;
			}
		}

		/// <summary>
		/// Sets a toggle back so the switch shows it; the handler skips that change while
		/// _finishedLoading is false, so nothing is sent to the server again.
		/// </summary>
		private void RollBack(Action setBack)
		{
			_finishedLoading = false;
			setBack();
			_finishedLoading = true;
		}

		public IMvxAsyncCommand DoneButtonCommand
		{
			get
			{
				return new MvxAsyncCommand(async o =>
				{
					_loadingDialogService.Show(this);

					try
					{
						// Update the _helperSettings
						var address = _helperSettings.Address;
						// Example: water and adhoc on, bin hidden, jobs off gives the list
						// ["waterRestrictionChanges", "adhoc"].
						List<string> notificationTopics = new List<string>();
						if (WaterRestrictionChanges)
							notificationTopics.Add("waterRestrictionChanges");
						if (BinNotificationVisible && BinNightReminders)
							notificationTopics.Add("binNight");
						if (JobsAtCouncilChecked)
							notificationTopics.Add("councilJobs");
						if (AdhocAlertsChecked)
							notificationTopics.Add("adhoc");

						// With a stored address its id is sent, and the response also sets
						// BinNotificationAvailable and HomeAddressSet. Without one, -1 is sent and
						// only the topics are stored.
						if (address != null)
						{
							// AddressId is a string; int.Parse throws if it is not numeric, caught below.
							var response = await _apiService.PutSessionUpdateNotifications(int.Parse(address.AddressId), notificationTopics);
						
							// A null topic list is treated as empty, which sets all four
							// preferences to false.
							var resultTopics = response.NotificationTopics ?? new string[0];
							UpdateNotificationTopics(resultTopics);
							_helperSettings.BinNotificationAvailable = response.BinNotificationAvailable;

							_helperSettings.HomeAddressSet = true;
						}
						else
						{
							var response = await _apiService.PutSessionUpdateNotifications(-1, notificationTopics);

							var resultTopics = response.NotificationTopics ?? new string[0];
							UpdateNotificationTopics(resultTopics);
						}
					}
					catch (Exception e)
					{
						// A failed request goes on as a refused one does, so the page can still be left.
						_mvxLog.ErrorException("Saving the alert choice failed", e);
					}
					finally
					{
						// Hidden on every path, so a failed request does not leave it shown.
						_loadingDialogService.Hide(this);
					}

					// Runs after the catch, so the flag is set and navigation happens even when
					// the request failed.
					_helperSettings.NotificationsViewed = true;

					// The target page comes from the tuple given to Prepare.
					if (NextPageIsMyPlace)
					{
						await _navigationService.Navigate<MyPlacePageViewModel>();
					}
					else
					{
						await _navigationService.Navigate<MasterDetailViewModel>();
					}
				});
			}
		}

		private void UpdateNotificationTopics(string[] topics)
		{
			// Each preference is true only when its exact topic string is present; for example,
			// ["adhoc"] sets adhoc true and the other three false. The toggle properties
			// themselves are not changed here.
			_helperSettings.CouncilJobsPreference = Array.Exists(topics, p => p == "councilJobs");
			_helperSettings.BinNightPreference = Array.Exists(topics, p => p == "binNight");
			_helperSettings.WaterRestrictionPreference = Array.Exists(topics, p => p == "waterRestrictionChanges");
			_helperSettings.AdhocAlertsPreference = Array.Exists(topics, p => p == "adhoc");
		}

		private void UpdateAddress()
		{
			SelectedAddress = _helperSettings.Address;
		}

		public Address SelectedAddress
		{
			get => _selectedAddress;
			set
			{
				// Set raises a change only when the value differs; the next line raises it again
				// every time.
				Set(ref _selectedAddress, value);
				RaisePropertyChanged(() => SelectedAddress);
			}
		}

		public bool JobsAtCouncilChecked
		{
			get => _jobsAtCouncilChecked;
			set => Set(ref _jobsAtCouncilChecked, value);
		}

		public bool BinNightReminders
		{
			get => _binNightReminders;
			set => Set(ref _binNightReminders, value);
		}

		public bool WaterRestrictionChanges
		{
			get => _waterRestrictionChanges;
			set => Set(ref _waterRestrictionChanges, value);
		}

		public bool AdhocAlertsChecked
		{
			get => _adhocAlertsChecked;
			set => Set(ref _adhocAlertsChecked, value);
		}

		public bool IsDoneVisible
		{
			get => _isDoneVisible;
			set
			{
				Set(ref _isDoneVisible, value);
			}
		}

		public bool NextPageIsMyPlace
		{
			get => _nextPageIsMyPlace;
			set
			{
				Set(ref _nextPageIsMyPlace, value);
			}
		}

		/// <summary>
		/// On gives a POST and off a DELETE for the topic. The returned boolean is what the handler
		/// treats as success, and both calls use the shared cancellation token.
		/// </summary>
		private async Task<bool> DoUpdateNotifPrefs(string pref, bool newVal)
		{
			if (newVal)
				return await _apiService.PostNotifPref(pref, _cts.Token);
			return await _apiService.DeleteNotifPref(pref, _cts.Token);
		}

		public override void ViewAppearing()
		{
			base.ViewAppearing();
			// The source is replaced only after it was cancelled, so calls started before the last
			// disappearance stay cancelled.
			if (_cts.IsCancellationRequested) _cts = new CancellationTokenSource();

			// Enabling the handler only here means the constructor's initial values never reach
			// the server.
			_finishedLoading = true;
		}

		public override void ViewDisappearing()
		{
			// Cancels pending preference calls; ViewAppearing makes a fresh source for later ones.
			_cts.Cancel();
			base.ViewDisappearing();
		}

		/// <summary>
		/// Load the notification history from api and sort result. This function always queries for data.
		/// </summary>
		public async Task LoadNotificationHistoryAsync()
		{
			// Display loading indicator
			_loadingDialogService.Show(this);

			try
			{
				var notificationHistory = await _apiService.GetNotificationHistory();

				// A null or empty result leaves NotificationHistoryItems as it was, but the change
				// events below still fire.
				if (notificationHistory?.Count > 0)
				{
					// Sort notification history by date in descending order
					notificationHistory = notificationHistory.OrderByDescending(item => item.SentDateTime).ToList();

					// Populate property
					NotificationHistoryItems = notificationHistory;
				}

				// All three are raised because both visibility properties are derived from the
				// item list.
				await RaisePropertyChanged(() => NotificationHistoryItems);
				await RaisePropertyChanged(() => NotificationHistoryVisible);
				await RaisePropertyChanged(() => NotificationHistorySeparatorVisible);
			}
			catch (Exception e)
			{
				// Log error
				_mvxLog.ErrorException("Notification history load failed", e);
			}
			finally
			{
				// Hide loading indicator
				_loadingDialogService.Hide(this);
			}
		}

		/// <summary>
		/// Because the method is async void, the catch below must handle every exception, since
		/// nothing awaits it.
		/// </summary>
		private async void ExecuteNotificationHistoryClicked(NotificationHistory notificationHistory)
		{
			// This function should never be called from a clicked event on a NotificationHistory object that has an empty MessageUrl value. The command should be disabled for cases where the value is empty.
			// This check is left here just in case.
			try
			{
				if (StringHelpers.CanExecuteNotificationHistoryClicked(notificationHistory))
				{
					// A URL starting with "http" in any case, which includes https, opens as an
					// external website. Any other value is passed to the navigation service as a
					// route.
					if (notificationHistory.MessageUrl.StartsWith("http", StringComparison.CurrentCultureIgnoreCase))
					{
						_urlService.ExecuteExternalLinkClicked(new ExternalLink
						{
							Type = ExternalLinkType.Website,
							Url = notificationHistory.MessageUrl
						});
						return;
					}

					await _navigationService.Navigate(notificationHistory.MessageUrl);
				}
			}
			catch (Exception e)
			{
				_mvxLog.Error("NotificationsSettingsPageViewModel.ExecuteNotificationHistoryClicked - error navigating notification history", e);
			}
		}
	}
}
