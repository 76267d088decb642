using Acr.UserDialogs;
using PriteTia.Converters;
using PriteTia.Core;
using PriteTia.CustomControls;
using PriteTia.CustomEffects;
using PriteTia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PriteTia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PublicEventsPage : BasePage<PublicEventsPageViewModel>
    {
        #region Fields

        private PublicEventsPage Me;
        private ScrollableListView ListViewEvents;
        private Label LblSettings;
        private Label LabelNoResultsSearch;
        private ContentView ContentViewSearchBar;
        private SearchBar searchBarEvents;

        #endregion

        #region Constructors

        public PublicEventsPage()
        {
            InitializeComponent();

#if __ANDROID__
            ListViewEvents.RefreshControlColor = ResourceLoader.ResourceManager.GetResource<Color>("BrandColor");
#endif
        }

        #endregion

        #region Layout

        private void InitializeComponent()
        {
            Me = this;

            var settingsTextToFormattedStringConverter = new SettingsTextToFormattedStringConverter();
            Resources = new ResourceDictionary
            {
                { "SettingsTextToFormattedStringConverter", settingsTextToFormattedStringConverter },
                { "PublicEventDateToGroupHeaderTextConverter", new PublicEventDateToGroupHeaderTextConverter() },
                { "PublicEventOccurenceToDateRangeVisibilityConverter", new PublicEventOccurenceToDateRangeVisibilityConverter() },
                { "PublicEventOccurenceToDateRangeTextConverter", new PublicEventOccurenceToDateRangeTextConverter() },
                { "PublicEventColorEnumToColorConverter", new PublicEventColorEnumToColorConverter() }
            };

            Title = GetCopy("PublicEventsPageTitle");

            // Toolbar
            var settingsItem = new ToolbarItem
            {
                Order = ToolbarItemOrder.Primary,
                Priority = 0,
                IconImageSource = CreateToolbarIcon("Filter")
            };
            settingsItem.SetBinding(MenuItem.CommandProperty, "GoToEventSettings");
            ToolbarItems.Add(settingsItem);

            var calendarItem = new ToolbarItem
            {
                Order = ToolbarItemOrder.Primary,
                IconImageSource = CreateToolbarIcon("CalendarFull")
            };
            calendarItem.SetBinding(MenuItem.CommandProperty, "AddToCalendarCommand");
            ToolbarItems.Add(calendarItem);

            var searchItem = new ToolbarItem
            {
                Order = ToolbarItemOrder.Primary,
                IconImageSource = CreateToolbarIcon("Search")
            };
            searchItem.SetBinding(MenuItem.CommandProperty, "ToggleSearchCommand");
            ToolbarItems.Add(searchItem);

            var inverseVisibilityConverter = GetStaticResource<IValueConverter>("InverseVisibilityConverter");

            var rootGrid = new Grid { RowSpacing = 0 };
            rootGrid.SetDynamicResource(VisualElement.BackgroundColorProperty, "Surface");

            // Results
            var resultsGrid = new Grid
            {
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            Grid.SetRow(resultsGrid, 0);
            resultsGrid.SetBinding(VisualElement.IsVisibleProperty, "ShowResults");

            ListViewEvents = new ScrollableListView
            {
                IsGroupingEnabled = true,
                HasUnevenRows = true,
                GroupDisplayBinding = new Binding("Date"),
                Footer = string.Empty,
                SeparatorVisibility = Device.RuntimePlatform == Device.Android
                    ? SeparatorVisibility.None
                    : SeparatorVisibility.Default
            };
            ListViewEvents.SetBinding(ListView.ItemsSourceProperty, "ResultEvents");
            ListViewEvents.SetBinding(ListView.HeaderProperty, "FeaturedEventModel");
            ListViewEvents.SetBinding(ListView.SelectedItemProperty, "SelectedEventModel", BindingMode.TwoWay);
            ListViewEvents.SetDynamicResource(VisualElement.BackgroundColorProperty, "GridCellRowBackgroundColour");
            ListViewEvents.SetDynamicResource(ListView.SeparatorColorProperty, "SeparatorColour");

            var headerLoader = new HeaderTemplateLoader { root = this };
            var headerTemplate = new DataTemplate(headerLoader.LoadDataTemplate);
            headerLoader.parentValues = new object[] { headerTemplate, ListViewEvents, resultsGrid, rootGrid, this };
            ListViewEvents.HeaderTemplate = headerTemplate;

            var groupHeaderLoader = new GroupHeaderTemplateLoader { root = this };
            var groupHeaderTemplate = new DataTemplate(groupHeaderLoader.LoadDataTemplate);
            groupHeaderLoader.parentValues = new object[] { groupHeaderTemplate, ListViewEvents, resultsGrid, rootGrid, this };
            ListViewEvents.GroupHeaderTemplate = groupHeaderTemplate;

            var eventLoader = new EventTemplateLoader { root = this };
            var eventTemplate = new DataTemplate(eventLoader.LoadDataTemplate);
            eventLoader.parentValues = new object[] { eventTemplate, ListViewEvents, resultsGrid, rootGrid, this };
            ListViewEvents.ItemTemplate = eventTemplate;

            resultsGrid.Children.Add(ListViewEvents);

            var resultsMonthFrame = new Frame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Padding = new Thickness(0),
                CornerRadius = 5
            };
            Grid.SetRow(resultsMonthFrame, 1);
            resultsMonthFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "Surface");
            resultsMonthFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("SearchActive", converter: inverseVisibilityConverter));
            resultsMonthFrame.SetDynamicResource(Frame.BorderColorProperty, "ContentBorder");

            var resultsMonthGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };

            var resultsPrevMonthButton = new ContentView { Content = CreateMonthLabel("PrevMonth") };
            resultsPrevMonthButton.SetBinding(VisualElement.IsVisibleProperty, "CanShowPrevMonthEvents");
            AddTapCommand(resultsPrevMonthButton, "GoToPrevMonthCommand");
            var resultsPrevMonthContainer = new ContentView
            {
                HorizontalOptions = LayoutOptions.Start,
                Padding = new Thickness(15, 24, 50, 24),
                Content = resultsPrevMonthButton
            };
            Grid.SetColumn(resultsPrevMonthContainer, 0);
            resultsMonthGrid.Children.Add(resultsPrevMonthContainer);

            var resultsNextMonthButton = new ContentView { Content = CreateMonthLabel("NextMonth") };
            resultsNextMonthButton.SetBinding(VisualElement.IsVisibleProperty, "CanShowNextMonthEvents");
            AddTapCommand(resultsNextMonthButton, "GoToNextMonthCommand");
            var resultsNextMonthContainer = new ContentView
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Padding = new Thickness(50, 24, 15, 24),
                Content = resultsNextMonthButton
            };
            Grid.SetColumn(resultsNextMonthContainer, 1);
            resultsMonthGrid.Children.Add(resultsNextMonthContainer);

            resultsMonthFrame.Content = resultsMonthGrid;
            resultsGrid.Children.Add(resultsMonthFrame);
            rootGrid.Children.Add(resultsGrid);

            // No results
            var noResultsView = new ContentView();
            Grid.SetRow(noResultsView, 0);
            noResultsView.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowResults", converter: inverseVisibilityConverter));

            var noResultsGrid = new Grid
            {
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(3, GridUnitType.Star) },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(3, GridUnitType.Star) },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(3, GridUnitType.Star) },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            noResultsGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsLoading", converter: inverseVisibilityConverter));

            var noResultsLabel = new Label
            {
                Margin = new Thickness(54, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                Text = GetCopy("PublicEventsNoResultsText")
            };
            Grid.SetRow(noResultsLabel, 1);
            noResultsGrid.Children.Add(noResultsLabel);

            LblSettings = new Label { Margin = new Thickness(54, 0) };
            Grid.SetRow(LblSettings, 3);
            LblSettings.SetBinding(VisualElement.IsVisibleProperty, new Binding("SearchActive", converter: inverseVisibilityConverter));
            LblSettings.HorizontalTextAlignment = TextAlignment.Center;
            LblSettings.Text = GetCopy("PublicEventSettingsTextLink");
            LblSettings.SetBinding(Label.FormattedTextProperty, new Binding("Text", converter: settingsTextToFormattedStringConverter, source: LblSettings));
            AddTapCommand(LblSettings, "GoToEventSettings");
            noResultsGrid.Children.Add(LblSettings);

            LabelNoResultsSearch = new Label { Margin = new Thickness(54, 0) };
            Grid.SetRow(LabelNoResultsSearch, 3);
            LabelNoResultsSearch.SetBinding(VisualElement.IsVisibleProperty, "SearchActive");
            LabelNoResultsSearch.HorizontalTextAlignment = TextAlignment.Center;
            LabelNoResultsSearch.Text = GetCopy("PublicEventsNoResultsSearch");
            noResultsGrid.Children.Add(LabelNoResultsSearch);

            var noResultsMonthFrame = new Frame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Padding = new Thickness(0)
            };
            Grid.SetRow(noResultsMonthFrame, 7);
            noResultsMonthFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "Surface");
            noResultsMonthFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("SearchActive", converter: inverseVisibilityConverter));

            var noResultsMonthGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };

            var noResultsPrevMonthButton = new ContentView
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Padding = new Thickness(15, 24, 15, 24),
                Content = CreateMonthLabel("PrevMonth")
            };
            noResultsPrevMonthButton.SetBinding(VisualElement.IsVisibleProperty, "CanShowPrevMonthEvents");
            AddTapCommand(noResultsPrevMonthButton, "GoToPrevMonthCommand");
            noResultsMonthGrid.Children.Add(noResultsPrevMonthButton);

            var noResultsNextMonthButton = new ContentView
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Padding = new Thickness(0, 24, 15, 24),
                Content = CreateMonthLabel("NextMonth")
            };
            Grid.SetColumn(noResultsNextMonthButton, 1);
            noResultsNextMonthButton.SetBinding(VisualElement.IsVisibleProperty, "CanShowNextMonthEvents");
            AddTapCommand(noResultsNextMonthButton, "GoToNextMonthCommand");
            noResultsMonthGrid.Children.Add(noResultsNextMonthButton);

            noResultsMonthFrame.Content = noResultsMonthGrid;
            noResultsGrid.Children.Add(noResultsMonthFrame);
            noResultsView.Content = noResultsGrid;
            rootGrid.Children.Add(noResultsView);

            // Search
            ContentViewSearchBar = new ContentView { VerticalOptions = LayoutOptions.StartAndExpand };
            ContentViewSearchBar.SetBinding(VisualElement.IsVisibleProperty, "SearchActive");

            searchBarEvents = new SearchBar
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Placeholder = GetCopy("SearchEvents"),
                Opacity = 1,
                HeightRequest = 42
            };
            searchBarEvents.SetBinding(SearchBar.SearchCommandProperty, "PerformEventsSearch");
            searchBarEvents.SetBinding(SearchBar.SearchCommandParameterProperty, new Binding("Text", source: searchBarEvents));
            searchBarEvents.TextChanged += SearchBarEvents_TextChanged;
            searchBarEvents.SetBinding(SearchBar.TextProperty, "EventsSearchText");
            searchBarEvents.SetDynamicResource(VisualElement.BackgroundColorProperty, "SearchBarBackgroundColour");
            searchBarEvents.SetDynamicResource(SearchBar.CancelButtonColorProperty, "Error");
            searchBarEvents.SetDynamicResource(SearchBar.TextColorProperty, "SearchBarTextColour");
            searchBarEvents.SetDynamicResource(SearchBar.PlaceholderColorProperty, "SearchBarPlaceholderColour");
            searchBarEvents.Effects.Add(new SearchBarEffect());

            var searchStack = new StackLayout();
            searchStack.Children.Add(searchBarEvents);
            ContentViewSearchBar.Content = searchStack;
            rootGrid.Children.Add(ContentViewSearchBar);

            Content = rootGrid;
        }

        private FontImageSource CreateToolbarIcon(string glyphKey)
        {
            var icon = new FontImageSource
            {
                Glyph = GetStaticResource<string>(glyphKey),
                Size = 20
            };
            icon.SetDynamicResource(FontImageSource.FontFamilyProperty, "IcomoonFontFamily");
            icon.SetDynamicResource(FontImageSource.ColorProperty, "ToolBarTextColor");
            return icon;
        }

        private static Label CreateMonthLabel(string copyKey)
        {
            var label = new Label
            {
                Text = GetCopy(copyKey),
                FontAttributes = FontAttributes.Bold,
                InputTransparent = true
            };
            label.SetDynamicResource(Label.TextColorProperty, "MonthSelection");
            return label;
        }

        private static void AddTapCommand(View view, string commandPath)
        {
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
            view.GestureRecognizers.Add(tapGestureRecognizer);
        }

        private static string GetCopy(string key)
        {
            return (string)((IMarkupExtension)new CopyExtension { Key = key }).ProvideValue(null);
        }

        private T GetStaticResource<T>(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (T)value;

            return (T)Application.Current.Resources[key];
        }

        #endregion
    }
}
