using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using PriteTia.Interfaces;
using PriteTia.Models;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace PriteTia.ViewModels
{
    /// <summary>
    /// Lets the user pick which things-to-do and public-facility categories are shown; selections
    /// are stored per category Id in helper settings.
    /// </summary>
    public class ThingsToDoFiltersViewModel : BaseViewModel
    {
        private readonly IAppStateService _appStateService;
        private readonly IHelperSettings _helperSettings;
        private Categories _categories;

        /// <summary>
        /// Track of the categories, and whether they're selectable or not
        /// </summary>
        private ObservableCollection<ThingsToDoCategories> _selectableCategories;

        public ThingsToDoFiltersViewModel(IAppStateService appStateService, IHelperSettings helperSettings, IStatusBarService statusBarService, INetworkService networkService, IMvxNavigationService navigationService, IMvxLog mvxLog) : base(statusBarService, networkService, navigationService, mvxLog)
        {
            _appStateService = appStateService;
            _helperSettings = helperSettings;
        }

        /// <summary>
        /// Injects all categories that should always be shown (i.e. no categories specified), otherwise
        /// injects saved category selections from previous user's choices (saved in settings)
        /// </summary>
        public override async Task Initialize()
        {
            await base.Initialize();
            _categories = await _appStateService.GetCategories();
            // Replaces the whole collection so the bound view receives one change notification.
            SelectableCategories = ProcessCategories(_categories);
        }

        /// <summary>
        /// Filters all categories into groups and injecting the IsSelected values from the
        /// app settings.
        /// </summary>
        private ObservableCollection<ThingsToDoCategories> ProcessCategories(Categories categories)
        {
            var groups = new ObservableCollection<ThingsToDoCategories>();

            // Sorted by Label so both groups list alphabetically regardless of source order.
            var items = categories.ThingsToDo.OrderBy(c => c.Label).Select(c => new ThingsToDoSelectable() { ThingToDo = c });
            var group = new ThingsToDoCategories(items) { GroupTitle = Copy.ThingsToDo };

            foreach (var item in group)
            {
                // Things to do with no saved choice start selected.
                item.IsSelected = _helperSettings.GetCategorySelection(item.ThingToDo.Id) ?? true; // Default to true if null
            }

            groups.Add(group);

            items = categories.PublicFacilities.OrderBy(c => c.Label).Select(c => new ThingsToDoSelectable() { ThingToDo = c });
            group = new ThingsToDoCategories(items) { GroupTitle = Copy.PublicFacilitiesTitle };

            foreach (var item in group)
            {
                // Public facilities with no saved choice start unselected, unlike things to do.
                item.IsSelected = _helperSettings.GetCategorySelection(item.ThingToDo.Id) ?? false; // Default to false if null
            }

            groups.Add(group);

            return groups;
        }

        /// <summary>
        /// Trigger an update to all view selectable items, then save new
        /// selections into app settings. Let _appStateService be aware that
        /// feature summary on Home page should be updated if selectable items
        /// have changed
        /// </summary>
        private void ApplyFilterChanges()
        {
            // Find any changes
            bool hasChanges = false;
            foreach (var category in SelectableCategories)
                foreach (var thingToDo in category)
                {
                    // Ignore if no changes
                    bool? value = _helperSettings.GetCategorySelection(thingToDo.ThingToDo.Id);
                    // A category with no saved value counts as changed, so its current default is
                    // saved on first close, e.g. an untouched facility stores false.
                    if (value.HasValue && value.Value == thingToDo.IsSelected)
                        continue;

                    // Only differing entries are written, keeping settings writes to what actually
                    // changed.
                    _helperSettings.SetCategorySelection(thingToDo.ThingToDo.Id, thingToDo.IsSelected);
                    hasChanges = true;
                }

            // Notify HomeViewModel if updates found
            if (hasChanges)
                _appStateService.ResetFeatureSummaries();
        }

        public override void ViewDisappearing()
        {
            base.ViewDisappearing();
            // Selections are saved when the page disappears rather than on every tap.
            ApplyFilterChanges();
        }

        public IMvxCommand HeaderTappedCommand => new MvxCommand(() =>
        {

        });

        public IMvxCommand<ThingsToDoCategories> HeaderToggledCommand => new MvxCommand<ThingsToDoCategories>((category) =>
        {
            category.ToggleSectionState();
        });

        public IMvxCommand ToggleCommand => new MvxCommand(() =>
        {
            // Each group raises its own selection notification so headers and rows redraw after a
            // toggle.
            foreach (var category in SelectableCategories)
            {
                category.NotifySelectionChanged();
            }
        });

        public ThingsToDoSelectable SelectedItem
        {
            // Always null so the same row can be tapped repeatedly, each tap flipping its
            // selection.
            get => null;
            set
            {
                // Raised before toggling so the list clears its highlight straight away.
                RaisePropertyChanged(() => SelectedItem);
                if (value != null)
                    value.IsSelected = !value.IsSelected;
                ToggleCommand.Execute();
            }
        }

        /// <summary>
        /// View binding variable - manages categories and their selectable/unselectable states
        /// </summary>
        public ObservableCollection<ThingsToDoCategories> SelectableCategories
        {
            get => _selectableCategories;
            private set => Set(ref _selectableCategories, value);
        }
    }
}
