/*
 * Shows public events for one month: it turns a selected date into a start/end range, loads event
 * summaries for the user's selected categories through the app state service, and groups their
 * occurrences into per-day collections plus one featured event. Prepare sets the range and asks
 * the app state service whether a reload is needed, and ViewAppearing then either loads or just
 * clears the loading flag. Month paging, the month picker and search each reset the shown results
 * and lead into LoadData or LoadDataSearch, which both pass the raw summaries to GroupEventByDate.
 * Reminder state for each occurrence is read from app settings under a key built from the
 * occurrence id.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using PriteTia.Interfaces;
using PriteTia.Models;
using Xamarin.Forms;

namespace PriteTia.ViewModels
{
    public class PublicEventsPageViewModel : BaseViewModel<DateTime, object>
    {
        private readonly IMonthPickerService _monthPicker;
        private readonly ISoundService _soundService;
        private readonly ILoadingDialogService _loadingDialogService;
        private readonly IHelperSettings _helperSettings;
        private readonly IDateHelper _dateHelper;
        private readonly IAppStateService _appStateService;
        private readonly IMvxNavigationService _navigationService;
        private readonly IMvxLog _mvxLog;
        private readonly IApiService _apiService;
        /// <summary>
        /// Range bounds computed by SetDateRange from the selected date; they filter occurrences in
        /// GroupEventByDate and are passed to the refresh check and the summary request.
        /// </summary>
        private DateTime _startDate;
        private DateTime _endDate;
        private string _eventsSearchText;
        private bool _searchActive;
        /// <summary>
        /// One-shot flag for LoadDataOnDateChange: date-change paths set it to 1 and that method
        /// clears it to 0 before loading, so a SelectDate call with the flag already at 0 skips the
        /// load.
        /// </summary>
        private int _count;
        private PublicEventDetailsModel _featuredEventModel;
        private PublicEventDetailsModel _selectedEventModel;
        /// <summary>
        /// Set by Prepare, the settings navigation, the item click and ViewAppearing; ViewAppearing
        /// recomputes it from the app state service before reading it and resets it to true
        /// afterwards.
        /// </summary>
        private bool _shouldRefresh = true;
        private DateTime _selectedDate = DateTime.Today;


        public PublicEventsPageViewModel(IMonthPickerService monthPicker,
            ISoundService soundService,
            ILoadingDialogService loadingDialogService,
            IHelperSettings helperSettings,
            IDateHelper dateHelper,
            IAppStateService appStateService,
            IStatusBarService statusBarService,
            INetworkService networkService,
            IMvxNavigationService navigationService,
            IMvxLog mvxLog,
            IApiService apiService) : base(statusBarService, networkService, navigationService, mvxLog, true)
        {
            _monthPicker = monthPicker;
            _soundService = soundService;
            _loadingDialogService = loadingDialogService;
            _helperSettings = helperSettings;
            _dateHelper = dateHelper;
            _appStateService = appStateService;
            _navigationService = navigationService;
            _mvxLog = mvxLog;
            _apiService = apiService;

            // The page starts in a loading state; ViewAppearing clears it when no reload is
            // needed.
            IsLoading = true;
            // Both commands are disabled while search is active; ToggleSearchCommand calls
            // ChangeCanExecute on them so the view re-queries that.
            AddToCalendarCommand = new Command(AddToCalendarSelected, () => CanExecuteAddToCalendarCommand);
            GoToEventSettings = new Command(async () =>
            {
                _shouldRefresh = false;
                await _navigationService.Navigate<EventsSettingsPageViewModel, DateTime>(_selectedDate);
            }, () => CanExecuteGoToEventSettings);
        }


        public override void Prepare()
        {
            base.Prepare();
            
            // Cached summaries in the app state service are reset before the refresh check, and
            // the range is set first because ShouldRefreshEvents compares against it.
            _appStateService.ResetEventSummaries();

            IsLoading = true;
            SetDateRange(DateTime.Today);
            _shouldRefresh = _appStateService.ShouldRefreshEvents(_startDate, _endDate, CategoryIds);
        }

        public override void Prepare(DateTime parameter)
        {
            base.Prepare(parameter);

            _appStateService.ResetEventSummaries();

            IsLoading = true;
            // Same as the parameterless Prepare, but the range is built around the passed date
            // instead of today.
            SetDateRange(parameter);
            _shouldRefresh = _appStateService.ShouldRefreshEvents(_startDate, _endDate, CategoryIds);
        }


        /// <summary>
        /// Ids of known categories that are selected; a category with no stored selection counts as
        /// selected because the default passed is true. An empty list makes LoadData skip the
        /// request.
        /// </summary>
        private List<int> CategoryIds =>
            _helperSettings.CategoryEvents.Where(m => _helperSettings.GetPublicEventCategorySelection(m.Id, true))
                .Select(m => m.Id).ToList();
        
        public Command AddToCalendarCommand { get; }
        
        public Command GoToEventSettings { get; }

        public bool CanExecuteGoToEventSettings => !SearchActive;

        public bool CanExecuteAddToCalendarCommand => !SearchActive;
        
        public bool EventSettingsTextVisible => !SearchActive;


        public string EventsSearchText
        {
            get => _eventsSearchText;
            set => Set(ref _eventsSearchText, value);
        }

        public bool SearchActive
        {
            get => _searchActive;
            set => Set(ref _searchActive, value);
        }

        /// <summary>
        /// A new command object is built on each get. Opening search clears the text and results;
        /// closing it reloads the current month through LoadData.
        /// </summary>
        public IMvxAsyncCommand ToggleSearchCommand => new MvxAsyncCommand(async () =>
        {
            SearchActive = !SearchActive;

            if (SearchActive)
            {
                EventsSearchText = String.Empty;
            }
            
            // Raised explicitly after Set so bindings and the CanExecute checks below see the new
            // value.
            await RaisePropertyChanged(() => SearchActive);

            AddToCalendarCommand.ChangeCanExecute();
            GoToEventSettings.ChangeCanExecute();

            if (SearchActive)
            {
                ResultEvents = null;
                FeaturedEventModel = null;
                await RaisePropertyChanged(() => ResultEvents);
            }
            else
            {
                await LoadData();
            }
        });


        /// <summary>
        /// Text that is null or shorter than three characters is ignored: a null length gives a
        /// null comparison, which is false.
        /// </summary>
        public IMvxCommand PerformEventsSearch => new MvxAsyncCommand<string>(async search =>
        {
            if (search?.Length >= 3)
            {
                await LoadDataSearch(search);
            }
        });


        /// <summary>
        /// Paging forward resets the results and sets the date-change flag so SelectDate reloads;
        /// AddMonths keeps the day where it can, so 31 Jan becomes 28 or 29 Feb.
        /// </summary>
        public IMvxAsyncCommand GoToNextMonthCommand => new MvxAsyncCommand(async o =>
        {
            _soundService.KeyboardClick();
                
            var nextMonth = _selectedDate.AddMonths(1);
            _count = 1;
            FeaturedEventModel = null;
            ResultEvents = null;
            await SelectDate(nextMonth);
        });

        public IMvxAsyncCommand GoToPrevMonthCommand => new MvxAsyncCommand(async o =>
        {
            _soundService.KeyboardClick();
        
            var previousMonth = _selectedDate.AddMonths(-1);
            _count = 1;
            FeaturedEventModel = null;
            ResultEvents = null;
            await SelectDate(previousMonth);
        });


        /// <summary>
        /// Clicks are ignored while IsLoading is true. Otherwise the command opens the details page
        /// through a URI that carries the summary id and the occurrence id; navigation errors are
        /// logged, not rethrown.
        /// </summary>
        public IMvxAsyncCommand<PublicEventDetailsModel> EventItemClickedCommand => new MvxAsyncCommand<PublicEventDetailsModel>(async selected =>
        {
            if (IsLoading)
            {
                return;
            }
            
            IsLoading = true;
            try
            {
                _shouldRefresh = false;
                _mvxLog.Debug("Image url: " + selected?.EventSummary?.CoverImage?.ImageUrl + " ");
                if (selected?.EventSummary != null)
                {
                    await _navigationService.Navigate(
                        $"pritetia://EventDetails/?eventSummaryId={selected.EventSummary.Id}&eventOccurrenceId={selected.EventOccurrence.Id}");
                }
            }
            catch (Exception e)
            {
                _mvxLog.ErrorException($"Error navigating to event details {selected?.EventSummary?.Id}", e);
            }
        });


        /// <summary>
        /// Reloads only when the app state service reports that the range or selected categories
        /// need it, then applies any reminder change stored by another page and clears it so it is
        /// applied once.
        /// </summary>
        public override async void ViewAppearing()
        {
            base.ViewAppearing();

            _shouldRefresh = _appStateService.ShouldRefreshEvents(_startDate, _endDate, CategoryIds);
            if (_shouldRefresh)
            {
                await LoadData();
            }
            else
            {
                IsLoading = false;
            }

            _shouldRefresh = true;
            if (_appStateService.UpdatedEventNotificationOccurrence != null)
            {
                UpdateNotification(_appStateService.UpdatedEventNotificationOccurrence);
                _appStateService.UpdatedEventNotificationOccurrence = null;
            }
        }

        /// <summary>
        /// Refreshes the subscribed flag of the featured event and of every listed item for that
        /// occurrence from the stored reminder setting, then notifies the view.
        /// </summary>
        private async void UpdateNotification(EventOccurrence updatedEventNotificationOccurrence)
        {
            if (FeaturedEventModel != null && FeaturedEventModel.EventOccurrence.Id ==
                updatedEventNotificationOccurrence.Id)
            {
                FeaturedEventModel.EventSubscribed =
                    _helperSettings.AppSettings.GetValueOrDefault(
                        $"Event_Reminders_{updatedEventNotificationOccurrence.Id}", false);
                await RaisePropertyChanged(() => FeaturedEventModel);
            }

            // ResultEvents is null after a search is opened, a month is changed or an empty load;
            // then there is no listed occurrence to update.
            foreach (var de in ResultEvents ?? Enumerable.Empty<DateEvents>())
            {
                var e = de.FirstOrDefault(x => x.EventOccurrence.Id == updatedEventNotificationOccurrence.Id);
                if (e != null)
                {
                    e.EventSubscribed =
                        _helperSettings.AppSettings.GetValueOrDefault(
                            $"Event_Reminders_{updatedEventNotificationOccurrence.Id}", false);
                }
            }

            await RaisePropertyChanged(() => ResultEvents);
        }

        public ObservableCollection<DateEvents> ResultEvents { get; set; }

        /// <summary>
        /// Tied to today and the selected date, so the previous-month button is enabled only when
        /// that earlier month is not before the current month.
        /// </summary>
        public bool CanShowPrevMonthEvents => CanShowPreviousMonthEvents(DateTime.Today, _selectedDate);

        public bool CanShowNextMonthEvents => true;

        /// <summary>
        /// Compares first-of-month dates. Example: today 15 May with selected 3 June gives 1 May
        /// against 1 May, true; selected 20 May gives 1 May against 1 April, false.
        /// </summary>
        public bool CanShowPreviousMonthEvents(DateTime currentDate, DateTime appCurrentDate)
        {
            var currentMonth = new DateTime(currentDate.Year, currentDate.Month, 1);
            var appMonth = appCurrentDate.AddMonths(-1);
            var appMonthBegin = new DateTime(appMonth.Year, appMonth.Month, 1);
            return currentMonth <= appMonthBegin;
        }


        /// <summary>
        /// Opens the month picker at the start date's month and year; the chosen date resets the
        /// results and sets the flag again so SelectDate reloads.
        /// </summary>
        private void AddToCalendarSelected()
        {
            _count = 1;
            _monthPicker.GetMonth(_startDate.Month, _startDate.Year, async d =>
            {
                _count = 1;
                FeaturedEventModel = null;
                ResultEvents = null;
                await SelectDate(d);
            });
        }

        /// <summary>
        /// Consumes the flag set by the date-change paths; the flag is cleared before the await.
        /// </summary>
        private async Task LoadDataOnDateChange()
        {
            if (_count == 0) return;

            _count = 0;
            await LoadData();
        }

        /// <summary>
        /// After loading, both navigation-availability properties are raised so the paging buttons
        /// update for the new month.
        /// </summary>
        public async Task SelectDate(DateTime selectedDate)
        {
            SetDateRange(selectedDate);
            await LoadDataOnDateChange();

            await RaisePropertyChanged(() => CanShowNextMonthEvents);
            await RaisePropertyChanged(() => CanShowPrevMonthEvents);
        }

        /// <summary>
        /// The date helper derives both bounds from today and the selected date.
        /// </summary>
        private void SetDateRange(DateTime selectedDate)
        {
            _selectedDate = selectedDate;
            _startDate = _dateHelper.GenerateStartTimeForDate(DateTime.Today, selectedDate);
            _endDate = _dateHelper.GenerateEndTimeForDate(DateTime.Today, selectedDate);
        }


        /// <summary>
        /// Registers unknown categories, builds day groups for occurrences in the range, assigns
        /// colors and seen flags, picks the featured event, and returns the groups sorted by date.
        /// A null summary list yields an empty collection with no featured event.
        /// </summary>
        public ObservableCollection<DateEvents> GroupEventByDate(Categories categories, List<EventSummary> eventSummaries)
        {
            var final = new ObservableCollection<DateEvents>();
            foreach (var publicEventCategory in categories?.PublicEvents ?? new List<PublicEventInfo>())
            {
                // A category whose label is not yet known is appended to the settings list and
                // stored as selected.
                if (_helperSettings.CategoryEvents.All(m => m.Label != publicEventCategory.Label))
                {
                    _helperSettings.CategoryEvents.Add(new PublicEventModel(publicEventCategory.Id,
                        publicEventCategory.Order, true,
                        publicEventCategory.Label));
                    _helperSettings.SetPublicEventCategorySelection(publicEventCategory.Id, true);
                }
            }

            // Featured tracking starts at DateTime.MaxValue so the first featured occurrence in
            // range always replaces it.
            FeaturedEventModel = null;
            EventSummary featuredEventSummary = null;
            EventOccurrence featuredEventOccurrenceModel = null;
            var featuredOccurrenceDate = DateTime.MaxValue;

            if (eventSummaries != null)
            {
                foreach (var es in eventSummaries)
                {
                    // An occurrence counts for the month if it starts or ends inside the range, or
                    // starts before and ends after it.
                    foreach (var occurrence in
                        es.Occurrences.Where(
                            eo => (eo.StartDateTime >= _startDate && eo.StartDateTime <= _endDate) ||
                                  (eo.EndDateTime >= _startDate && eo.EndDateTime <= _endDate) ||
                                  (eo.StartDateTime < _startDate && eo.EndDateTime > _endDate)).ToList())
                    {
                        var sd = occurrence.StartDateTime;

                        // Among featured summaries the earliest start wins; with the less-or-equal
                        // test an equal start met later replaces the earlier one.
                        if (es.Featured)
                        {
                            if (sd <= featuredOccurrenceDate)
                            {
                                featuredOccurrenceDate = sd;
                                featuredEventSummary = es;
                                featuredEventOccurrenceModel = occurrence;
                            }
                        }
                        
                        // Groups use the start day, so for a March range an occurrence from 25 Feb
                        // to 2 Mar passes the range test and lands in a 25 Feb group.
                        var key = new DateTime(sd.Year, sd.Month, sd.Day);
                        if (final.Where(de => de.Date.Equals(key)).Any() == false)
                        {
                            final.Add(new DateEvents() { Date = key });
                        }

                        final.Single(de => de.Date == key).Add(new PublicEventDetailsModel()
                        {
                            EventSummary = es,
                            EventOccurrence = occurrence
                        });
                    }
                }

                // Day groups are visited in the order they were created, which follows the input
                // order, not date order; within a day items are sorted by start time.
                var seenSummaries = new HashSet<EventSummary>();
                var colorIndex = 0;
                foreach (var fi in final)
                {
                    var tempFi = fi.OrderBy(e => e.EventOccurrence.StartDateTime).Select(e =>
                    {
                        // SummarySeen is false only for the first item of each summary met in this
                        // walk, true for its later occurrences.
                        var summarySeen = seenSummaries.Contains(e.EventSummary);

                        if (!summarySeen)
                        {
                            seenSummaries.Add(e.EventSummary);
                        }

                        // One color counter runs across all days and wraps after ten: twelve items
                        // get colors 0 to 9, then 0 and 1.
                        var color = (PublicEventColor) colorIndex++;
                        colorIndex %= 10;
                        
                        return new PublicEventDetailsModel
                        {
                            EventSummary = e.EventSummary,
                            EventOccurrence = e.EventOccurrence,
                            SummarySeen = summarySeen,
                            SummaryColor = color,
                            EventSubscribed =
                                _helperSettings.AppSettings.GetValueOrDefault(
                                    $"Event_Reminders_{e.EventOccurrence.Id}", false)
                        };
                    }).ToList();

                    // Each group is cleared and refilled in place with the rebuilt items.
                    fi.Clear();
                    foreach (var det in tempFi)
                    {
                        fi.Add(det);
                    }
                }

                // When no featured occurrence falls inside the range, the first featured summary
                // is used with its first occurrence, which may lie outside the shown month. If
                // that summary has no occurrences, there is no featured event.
                if (featuredEventSummary == null && eventSummaries != null)
                {
                    var list = eventSummaries.Where(item => item.Featured);
                    if (list?.Count() > 0)
                    {
                        featuredEventSummary = eventSummaries.FirstOrDefault(item => item.Featured);
                        featuredEventOccurrenceModel = featuredEventSummary.Occurrences?.FirstOrDefault();
                    }
                }

                if (featuredEventSummary != null && featuredEventOccurrenceModel != null)
                {
                    FeaturedEventModel = new PublicEventDetailsModel()
                    {
                        EventOccurrence = featuredEventOccurrenceModel,
                        EventSummary = featuredEventSummary,
                        EventSubscribed =
                            _helperSettings.AppSettings.GetValueOrDefault(
                                $"Event_Reminders_{featuredEventOccurrenceModel.Id}", false),
                    };
                }
            }

            // A new collection is returned sorted by day; the groups themselves are the same
            // objects that were filled above.
            return
                new ObservableCollection<DateEvents>(
                    final.OrderBy(de => de.Date));
        }


        /// <summary>
        /// Loads summaries for the current range and selected categories, replaces the results and
        /// featured event, and always hides the loading dialog. Errors are logged, not rethrown,
        /// and ShowResults is raised in every case.
        /// </summary>
        public async Task LoadData()
        {
            try
            {
                _loadingDialogService.Show(this);

                var categories = await _appStateService.GetCategories();
                
                // With no categories nothing is replaced and the current results stay.
                if (categories != null)
                {
                    // The category list in settings is seeded only when empty, keeping any stored
                    // selection and defaulting to selected.
                    if (_helperSettings.CategoryEvents.Any() == false)
                    {
                        _helperSettings.CategoryEvents = new ObservableCollection<PublicEventModel>(
                            categories.PublicEvents.Select(wo =>
                                new PublicEventModel(wo.Id, wo.Order,
                                    _helperSettings.GetPublicEventCategorySelection(wo.Id, true),
                                    wo.Label)));
                    }
                    
                    var categoriesSelected = CategoryIds;
                    
                    // With no selected category no request is made and the empty-result branch
                    // runs.
                    var eventSummaries = categoriesSelected.Any() ? await _appStateService.GetEventSummaries(_startDate, _endDate, categoriesSelected, this) : null;

                    if (eventSummaries != null && eventSummaries.Any())
                    {
                        FeaturedEventModel = null;
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await RaisePropertyChanged(() => FeaturedEventModel);
                        });

                        // On platforms other than iOS the existing collection is cleared before
                        // the property is replaced.
                        if (Device.RuntimePlatform != Device.iOS && ResultEvents != null && ResultEvents.Any())
                        {
                            ResultEvents.Clear();
                        }

                        ResultEvents = GroupEventByDate(categories, eventSummaries);
                    }
                    else
                    {
                        // Empty or missing results clear the list and featured event and refresh
                        // the settings-hint visibility.
                        FeaturedEventModel = null;
                        ResultEvents = null;
                        await RaisePropertyChanged(() => EventSettingsTextVisible);
                    }

                    await RaisePropertyChanged(() => ResultEvents);
                    await RaisePropertyChanged(() => FeaturedEventModel);
                }
            }
            catch (Exception e)
            {
                _mvxLog.ErrorException("Could not load event summaries", e);
            }
            finally
            {
                _loadingDialogService.Hide(this);
            }

            await RaisePropertyChanged(() => ShowResults);
        }
        
        /// <summary>
        /// Fetches summaries matching the text from the API service and groups them the same way as
        /// LoadData; GroupEventByDate still applies the current range, so only occurrences within
        /// it are listed, while the featured fallback can use any featured summary.
        /// </summary>
        private async Task LoadDataSearch(string search)
        {
            try
            {
                _loadingDialogService.Show(this);
                
                var eventSummaries = await _apiService.GetEventSummariesSearch(search);

                if (eventSummaries != null && eventSummaries.Any())
                {
                    if (ResultEvents != null)
                    {
                        ResultEvents.Clear();
                    }
                    FeaturedEventModel = null;
                    
                    // Categories are fetched again here because GroupEventByDate uses them to
                    // register new categories.
                    ResultEvents = GroupEventByDate(await _appStateService.GetCategories(), eventSummaries);
                }
                else
                {
                    FeaturedEventModel = null;
                    ResultEvents = null;
                    await RaisePropertyChanged(() => EventSettingsTextVisible);
                }

                await RaisePropertyChanged(() => ResultEvents);
                await RaisePropertyChanged(() => FeaturedEventModel);
            }
            catch (Exception e)
            {
                _mvxLog.ErrorException("Could not load event summaries (search)", e);
            }
            finally
            {
                _loadingDialogService.Hide(this);
            }

            await RaisePropertyChanged(() => ShowResults);
        }

        public PublicEventDetailsModel FeaturedEventModel
        {
            get => _featuredEventModel;
            set => Set(ref _featuredEventModel, value);
        }

        /// <summary>
        /// Setting an item starts the click command without awaiting it, then resets the backing
        /// field to null and raises the change so the bound selection is cleared.
        /// </summary>
        public PublicEventDetailsModel SelectedEventModel
        {
            get => _selectedEventModel;
            set
            {
                Set(ref _selectedEventModel, value);
                if (value != null)
                {
                    EventItemClickedCommand.ExecuteAsync(value);
                    _selectedEventModel = null;
                    // ReSharper disable once CSharpWarnings::CS4014
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// True only when there is at least one day group.
        /// </summary>
        public bool ShowResults => ResultEvents?.Any() == true;
        
        /// <summary>
        /// Clears the results and featured event and notifies the view for both.
        /// </summary>
        public async void ClearEvents()
        {
            FeaturedEventModel = null;
            ResultEvents = null;
            await RaisePropertyChanged(() => ResultEvents);
            await RaisePropertyChanged(() => FeaturedEventModel);
        }
    }
}
