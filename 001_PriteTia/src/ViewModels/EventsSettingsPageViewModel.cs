/*
 * Lets the user choose which public event categories to follow. Initialize fetches categories and
 * builds one group whose items start checked from the saved selection, defaulting to checked; each
 * item's PropertyChanged is hooked so IsErrorVisible is re-evaluated as boxes change. Tapping a
 * list row goes through the SelectedItem setter, which flips that item and asks every group to
 * report its selection change. When the page disappears, ApplyFilterChanges saves only the
 * categories whose state differs from settings, unhooks the handlers, and resets the stored event
 * summaries if anything changed.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using PriteTia.Interfaces;
using PriteTia.Models;

namespace PriteTia.ViewModels
{
    public class EventsSettingsPageViewModel : BaseViewModel<DateTime, object>
    {
        readonly IHelperSettings _helperSettings;
        readonly IAppStateService _appStateService;

        ObservableCollection<EventsCategories> _publicEventCategories;

        /// <summary>
        /// MinValue until Prepare stores the date passed in by navigation.
        /// </summary>
        public DateTime EventDate { get; private set; } = DateTime.MinValue;

        public EventsSettingsPageViewModel(
            IHelperSettings helperSettings,
            IAppStateService appStateService,
            IStatusBarService statusBarService,
            INetworkService networkService,
            IMvxNavigationService navigationService,
            IMvxLog mvxLog) : base(
            statusBarService,
            networkService,
            navigationService,
            mvxLog)
        {
            _helperSettings = helperSettings;
            _appStateService = appStateService;
        }


        public override void Prepare(DateTime parameter)
        {
            base.Prepare(parameter);

            EventDate = parameter;
        }

        public async override Task Initialize()
        {
            await base.Initialize();

            var categories = await _appStateService.GetCategories();

            PublicEventCategories = ProcessCategories(categories);
            // Raised again now that the list is set; the raises made while it was built saw none.
            await RaisePropertyChanged(() => IsErrorVisible);
        }

        ObservableCollection<EventsCategories> ProcessCategories(Categories categories)
        {
            var result = new ObservableCollection<EventsCategories>();

            if (categories != null)
            {
                // Each item is created checked and then overwritten from settings in the loop
                // below.
                var publicEvents = new EventsCategories(categories.PublicEvents.Select(wo => new PublicEventModel(wo.Id, wo.Order, true, wo.Label)))
                {
                    GroupTitle = Copy.IWantToKnowMoreAboutTheseKindOfThings,
                };

                foreach (var cat in publicEvents)
                {
                    cat.PropertyChanged += PublicEventCategory_PropertyChanged;

                    // Saved selection for this category id; a category never saved counts as
                    // checked.
                    cat.IsChecked = _helperSettings.GetPublicEventCategorySelection(cat.Id, true);
                }

                result.Add(publicEvents);
            }

            return result;
        }

        void PublicEventCategory_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(() => IsErrorVisible);
        }

        public override void ViewDisappearing()
        {
            base.ViewDisappearing();

            ApplyFilterChanges();
        }

        void ApplyFilterChanges()
        {
            var shouldRefreshContent = false;
            // The list is still unset when the page is left before Initialize has loaded it.
            foreach (var categoryGroup in PublicEventCategories ?? new ObservableCollection<EventsCategories>())
            {
                // The settings object is given each group in turn; with the single group built
                // here that is the only one it ends up holding.
                _helperSettings.CategoryEvents = categoryGroup;

                foreach (var cat in categoryGroup)
                {
                    // only refresh if there's a change from what was initialized in viewstart
                    if (_helperSettings.GetPublicEventCategorySelection(cat.Id, true) != cat.IsChecked)
                    {
                        _helperSettings.SetPublicEventCategorySelection(cat.Id, cat.IsChecked);
                        shouldRefreshContent = true;
                    }

                    // Detaches handlers added in ProcessCategories.
                    cat.PropertyChanged -= PublicEventCategory_PropertyChanged;
                }
            }

            if (shouldRefreshContent)
            {
                // Cached summaries are reset only when at least one category changed, so leaving
                // the page untouched causes no reload.
                _appStateService.ResetEventSummaries();
            }
        }

        public PublicEventModel SelectedItem
        {
            // Always null so the list shows no lingering selection; the setter raises the change
            // right away to push that null back to the view.
            get => null;
            set
            {
                // Unselect item after selection!
                this.RaisePropertyChanged(() => SelectedItem);

                if (value != null)
                {
                    // A tap on a row flips its check state, the same effect as tapping the box.
                    value.IsChecked = !value.IsChecked;
                }

                ToggleCategoryCommand.Execute();
            }
        }

        public IMvxCommand ToggleCategoryCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    // Each group is asked to announce its selection change so its bindings
                    // refresh.
                    foreach (var cat in PublicEventCategories)
                    {
                        cat.NotifySelectionChanged();
                    }
                });
            }
        }

        public bool IsErrorVisible
        {
            get
            {
                if (PublicEventCategories != null
                    && PublicEventCategories.Any())
                {
                    // True only when categories exist and no item in any group is checked; an
                    // empty or unloaded list shows no error.
                    return PublicEventCategories.All(c => c.All(w => !w.IsChecked));
                }

                return false;
            }
        }

        public ObservableCollection<EventsCategories> PublicEventCategories
        {
            get { return _publicEventCategories; }
            set { Set(ref _publicEventCategories, value); }
        }

        public IMvxCommand<EventsCategories> HeaderToggledCommand
        {
            get
            {
                return new MvxCommand<EventsCategories>((c) =>
                {
                    // Expanding or collapsing is left to the group itself.
                    c.ToggleSectionState();
                });
            }
        }
    }
}
