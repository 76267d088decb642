/*
 * Builds the public events page entirely in code and binds it to PublicEventsPageViewModel. The
 * page shows a grouped event list with a featured-event header and month navigation, a no-results
 * panel, and a search bar laid over the list. When the view model's SearchActive changes, the
 * search bar is focused or unfocused and cleared. When FeaturedEventModel changes, the list's top
 * margin is reset, the featured image height is recomputed and the list scrolls to the top. Nested
 * template loaders hold the page as root and build header, group-header and item cells on demand.
 * Those cells read converters from the page Resources that InitializeComponent fills first.
 */
using PriteTia.Converters;
using PriteTia.CustomControls;
using PriteTia.CustomEffects;
using PriteTia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.ComponentModel;

namespace PriteTia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PublicEventsPage : BasePage<PublicEventsPageViewModel>
    {
        #region Fields

        /// <summary>
        /// Set to this page in InitializeComponent. Item cells use it as a binding source because
        /// their own BindingContext is the event item, not the view model.
        /// </summary>
        private PublicEventsPage Me;
        /// <summary>
        /// Created in InitializeComponent together with the other controls below. Later handlers
        /// reach the controls only through these fields.
        /// </summary>
        private ScrollableListView ListViewEvents;
        private Label LblSettings;
        private Label LabelNoResultsSearch;
        private ContentView ContentViewSearchBar;
        private SearchBar searchBarEvents;

        #endregion

        /// <summary>
        /// Defaults to 0.0. Each featured header binds its image HeightRequest to this property, so
        /// setting it resizes the header image.
        /// </summary>
        public static readonly BindableProperty FeatureImageHeightRequestProperty = BindableProperty.Create("FeatureImageHeightRequest", typeof(double), typeof(PublicEventsPage), 0.00, BindingMode.OneWay);

        public double FeatureImageHeightRequest
        {
            get => (double)GetValue(FeatureImageHeightRequestProperty);
            set => SetValue(FeatureImageHeightRequestProperty, value);
        }

        /// <summary>
        /// iOS list rows are inset 10 units from the left; other platforms use no inset. This is
        /// applied whenever the list margin is reset.
        /// </summary>
        private readonly double _listViewLeftMargin = Device.RuntimePlatform == Device.iOS ? 10 : 0;

        public PublicEventsPage()
        {
            InitializeComponent();

            // Recomputes the featured image height and scrolls to the top after every page resize,
            // for example a rotation.
            SizeChanged += OnSizeChanged;
        }

        protected override void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Going inactive also empties the search text. If results exist, that empty text
            // reaches SearchBarEvents_TextChanged, which clears them.
            if (e.PropertyName == nameof(ViewModel.SearchActive))
            {
                if (ViewModel.SearchActive)
                {
                    searchBarEvents?.Focus();
                }
                else
                {
                    searchBarEvents?.Unfocus();

                    if (searchBarEvents != null)
                    {
                        searchBarEvents.Text = string.Empty;
                    }
                }
            }

            // The search bar shares grid row 0 with the list and is drawn over it. While
            // searching, the list is pushed down by the bar's HeightRequest of 42. On iOS with
            // search active the margin becomes (10, 42, 0, 0); on Android with search off it
            // becomes (0, 0, 0, 0).
            if (e.PropertyName == nameof(ViewModel.FeaturedEventModel))
            {
                if (ViewModel.SearchActive)
                {
                    ListViewEvents.Margin = new Thickness(_listViewLeftMargin, searchBarEvents.HeightRequest, 0, 0);
                }
                else
                {
                    ListViewEvents.Margin = new Thickness(_listViewLeftMargin, 0, 0, 0);
                }

                SetFeatureImageHeightRequest();

                ScrollToTop();
            }
        }

        private void SetFeatureImageHeightRequest()
        {
            // If any link in the chain is null, nothing is set and the previous height stays.
            if (ViewModel?.FeaturedEventModel?.EventSummary?.CoverImage != null)
            {
                double screenSizeWidth = 0;

                // The width comes from the main page on Android and from the scaled screen size on
                // iOS.
                if (Device.RuntimePlatform == Device.Android)
                {
                    screenSizeWidth = Application.Current.MainPage.Width;
                }
                else if (Device.RuntimePlatform == Device.iOS)
                {
                    screenSizeWidth = Device.Info.ScaledScreenSize.Width;
                }

                // AspectRatio is used as height per unit of width, after taking 15 off the width.
                // A width of 375 with a ratio of 0.5 gives (375 - 15) * 0.5 = 180.
                FeatureImageHeightRequest = (screenSizeWidth - 15) * ViewModel.FeaturedEventModel.EventSummary.CoverImage.AspectRatio;
            }
        }

        private void OnSizeChanged(object sender, EventArgs e)
        {
            SetFeatureImageHeightRequest();
            ScrollToTop();
        }

        private void ScrollToTop()
        {
            // Scrolling happens only once a result collection exists.
            if (ViewModel.ResultEvents != null)
            {
                ListViewEvents.ScrollToTop();
            }
        }

        private void SearchBarEvents_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Emptying the text, or leaving only whitespace, clears existing results. Searching
            // itself runs only through the bound PerformEventsSearch command, which gets the
            // current text as its parameter.
            if (ViewModel.ResultEvents?.Count > 0 && string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                ViewModel.ClearEvents();
            }
        }

        #region Layout

        /// <summary>
        /// Resources are registered first because the item and group-header templates, and
        /// LblSettings' formatted text, look converters up by key. The root grid's three children
        /// all sit in row 0 and are stacked in order. The results grid shows when ShowResults is
        /// true, the no-results view shows when it is false, and the search overlay is added last
        /// so it draws on top. Both month-navigation frames hide while searching. The no-results
        /// grid also hides while loading.
        /// </summary>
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

        /// <summary>
        /// Only the glyph is read once. Font family and colour stay dynamic resources, so theme
        /// changes recolour the icon.
        /// </summary>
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

        /// <summary>
        /// InputTransparent lets taps on the text reach the gesture recognizer on the ContentView
        /// that wraps the label.
        /// </summary>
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
            // The command path resolves against the view's inherited BindingContext, which is the
            // page's view model.
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
            view.GestureRecognizers.Add(tapGestureRecognizer);
        }

        private static string GetCopy(string key)
        {
            // Resolves localized text by key through CopyExtension, passing no service provider.
            return (string)((IMarkupExtension)new CopyExtension { Key = key }).ProvideValue(null);
        }

        /// <summary>
        /// The page's own Resources are checked first, then the application's. The application
        /// indexer throws for a missing key, and a value of the wrong type throws on the cast.
        /// </summary>
        private T GetStaticResource<T>(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (T)value;

            return (T)Application.Current.Resources[key];
        }

        #endregion

        /// <summary>
        /// Each group header has a 1-unit row holding a Surface-coloured grid as a separator, above
        /// the bold date label. The group's Date is turned into header text by the page's
        /// converter.
        /// </summary>
        private DataTemplate CreateGroupHeaderTemplate()
        {
            return new DataTemplate(() =>
            {
                var cell = new ViewCell { StyleId = "none" };

                var grid = new Grid();
                grid.SetDynamicResource(VisualElement.BackgroundColorProperty, "GridCellRowBackgroundColour");
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var separator = new Grid();
                separator.SetDynamicResource(VisualElement.BackgroundColorProperty, "Surface");
                grid.Children.Add(separator);

                var dateLabel = new Label
                {
                    Margin = new Thickness(16, 16, 0, 0),
                    FontSize = 15,
                    FontAttributes = FontAttributes.Bold
                };
                Grid.SetRow(dateLabel, 1);
                dateLabel.SetBinding(Label.TextProperty, new Binding("Date", converter: FindConverter("PublicEventDateToGroupHeaderTextConverter")));
                grid.Children.Add(dateLabel);

                cell.View = grid;
                return cell;
            });
        }

        /// <summary>
        /// Uses the same two-step lookup as GetStaticResource, fixed to converters.
        /// </summary>
        private IValueConverter FindConverter(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return (IValueConverter)value;
            }

            return (IValueConverter)Application.Current.Resources[key];
        }

        /// <summary>
        /// Each event cell is a Frame that is rounded, shadowed and inset on Android, and flat on
        /// other platforms. Inside is a 10-unit colour strip in column 0 and the name, date range
        /// and notification icon in column 1.
        /// </summary>
        public DataTemplate LoadDataTemplate()
        {
            return
                new DataTemplate(() =>
                {
                    Frame content;
                    Grid firstGrid;
                    Grid eventColor;
                    Grid detailsGrid;
                    Label eventName;
                    StackLayout stackLayout;
                    Label eventDateText;
                    Label notificationIcon;
                    TapGestureRecognizer tapGestureRecognizer;

                    content = new Frame
                    {
                        Padding = new Thickness(0),
                        CornerRadius = Device.RuntimePlatform == Device.Android ? 10 : 0,
                        Margin = Device.RuntimePlatform == Device.Android ? new Thickness(16, 5, 16, 5) : new Thickness(0),
                        HasShadow = Device.RuntimePlatform == Device.Android
                    };
                    content.SetDynamicResource(Xamarin.Forms.VisualElement.BackgroundColorProperty, "GridCellRowBackgroundColour");
                    content.SetDynamicResource(Frame.BorderColorProperty, "ContentBorder");

                    // GestureRecogniser
                    tapGestureRecognizer = new TapGestureRecognizer();
                    tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding { Source = Me, Path = "ViewModel.EventItemClickedCommand" });
                    // The path "." passes the whole event item as the command parameter.
                    tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                    content.GestureRecognizers.Add(tapGestureRecognizer);

                    eventColor = new Grid
                    {
                        Opacity = 0.7
                    };
                    // SummaryColor is an enum, so the converter from the page resources maps it
                    // to a colour; a missing resource key throws when a cell is built.
                    eventColor.SetBinding
                    (
                        Xamarin.Forms.VisualElement.BackgroundColorProperty,
                        new Binding { Converter = (IValueConverter)Resources["PublicEventColorEnumToColorConverter"], Path = "SummaryColor" }
                    );

                    eventName = new Label
                    {
                        LineBreakMode = Device.RuntimePlatform == Device.iOS
                            ? LineBreakMode.TailTruncation
                            : Device.RuntimePlatform == Device.Android ? LineBreakMode.WordWrap : LineBreakMode.NoWrap
                    };
                    eventName.SetBinding
                    (
                        Xamarin.Forms.Label.TextProperty,
                        new Binding { Path = "EventSummary.Name" }
                    );

                    eventDateText = new Label();
                    eventDateText.SetBinding
                    (
                        Xamarin.Forms.Label.TextProperty,
                        new Binding
                        {
                            Converter = (IValueConverter)Resources["PublicEventOccurenceToDateRangeTextConverter"],
                            ConverterParameter = "False", Path = "EventOccurrence"
                        }
                    );
                    // A second converter decides from the same EventOccurrence whether the date
                    // text shows at all.
                    eventDateText.SetBinding
                    (
                        Xamarin.Forms.VisualElement.IsVisibleProperty,
                        new Binding
                        {
                            Converter = (IValueConverter)Resources["PublicEventOccurenceToDateRangeVisibilityConverter"],
                            Path = "EventOccurrence"
                        }
                    );

                    notificationIcon = new Label
                    {
                        Margin = new Thickness(15, 0, 0, 0),
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Center,
                        Style = (Xamarin.Forms.Style)Xamarin.Forms.Application.Current.Resources["Icomoon"],
                        Text = Xamarin.Forms.Application.Current.Resources["Notifications"] as string
                    };
                    // The icon shows only for events the user is subscribed to.
                    notificationIcon.SetBinding
                    (
                        Xamarin.Forms.VisualElement.IsVisibleProperty,
                        new Binding { Path = "EventSubscribed" }
                    );
                    notificationIcon.SetDynamicResource(Xamarin.Forms.Label.TextColorProperty, "NotificationSettingsIconColour");

                    stackLayout = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Margin = new Thickness(0, 10, 0, 0),
                        Children =
                        {
                            eventDateText,
                            notificationIcon
                        }
                    };
                    // The date row goes in row 1; eventName stays in the default row 0.
                    Grid.SetRow(stackLayout, 1);

                    detailsGrid = new Grid
                    {
                        VerticalOptions = LayoutOptions.Center,
                        Margin = new Thickness(0, 15, 0, 15),
                        RowDefinitions = {
                            new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") },
                            new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") },
                        },
                        Children =
                        {
                            eventName,
                            stackLayout
                        }
                    };
                    Grid.SetColumn(detailsGrid, 1);

                    // Column widths are parsed from "10" and "*": a fixed strip plus the remaining
                    // width. eventColor takes the default column 0.
                    firstGrid = new Grid
                    {
                        ColumnSpacing = 10,
                        ColumnDefinitions = {
                            new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("10") },
                            new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") },
                        },
                        Children =
                        {
                            eventColor,
                            detailsGrid
                        }
                    };

                    content.Content = firstGrid;

                    return new ViewCell
                    {
                        View = content
                    };
                });
        }

        private sealed class HeaderTemplateLoader : TemplateLoader<PublicEventsPage>
        {
            internal object LoadDataTemplate()
            {
                // A new FeaturedEventView is built for every header. Its tap targets the page's
                // EventItemClickedCommand, and its image height follows FeatureImageHeightRequest.
                var view = new FeaturedEventView();
                view.FeaturedTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ViewModel.EventItemClickedCommand", source: root));
                view.FeaturedImage.SetBinding(VisualElement.HeightRequestProperty, new Binding(nameof(FeatureImageHeightRequest), source: root));
                return view;
            }
        }

        private sealed class GroupHeaderTemplateLoader : TemplateLoader<PublicEventsPage>
        {
            /// <summary>
            /// Each call builds a fresh DataTemplate and immediately creates one group-header cell
            /// from it.
            /// </summary>
            internal object LoadDataTemplate() => root.CreateGroupHeaderTemplate().CreateContent();
        }

        private sealed class EventTemplateLoader : TemplateLoader<PublicEventsPage>
        {
            /// <summary>
            /// Each call builds a fresh item DataTemplate through the page and returns one new cell
            /// from it.
            /// </summary>
            internal object LoadDataTemplate() => root.LoadDataTemplate().CreateContent();
        }
    }
}
