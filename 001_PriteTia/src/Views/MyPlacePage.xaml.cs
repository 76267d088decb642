/*
 * Builds the whole "my place" screen in code and binds it to the page's view model: address
 * actions, bin collections, a bin-problem link, notification status, water restrictions, grouped
 * water telemetry, external links and a half-transparent loading overlay. Each repeater gets an
 * empty DataTemplate whose LoadTemplate delegate points at a small loader object, and that loader
 * calls back into this page to build one cell per item. Resource lookups try the page's own
 * dictionary and then the application's. That dictionary is filled at the start of
 * InitializeComponent, before any lookup that uses it.
 */
using MvvmCross.Forms.Presenters.Attributes;
using PriteTia.Converters;
using PriteTia.CustomControls;
using PriteTia.Models;
using PriteTia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PriteTia.Views
{
    [MvxNavigationPage()]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyPlacePage : BasePage<MyPlacePageViewModel>
    {
        private MyPlacePage Me;
        /// <summary>
        /// Holds the water telemetry repeater; it is assigned at the end of InitializeComponent.
        /// </summary>
        private RepeaterView<WaterTelemetryDisplay> repeaterWaterTelemetryGroupHeader;

        public MyPlacePage()
        {
            // The constructor does nothing else, because every view, binding and resource is
            // created inside InitializeComponent.
            InitializeComponent();
        }

        /// <summary>
        /// Makes a new DataTemplate on each call, and its factory builds a fresh cell every time it
        /// runs; BinCollectionItemTemplate calls this and then CreateContent for each bin item.
        /// </summary>
        private DataTemplate CreateBinTemplate()
        {
            return new DataTemplate(() =>
            {
                var tapGesture = new TapGestureRecognizer();
                // The command uses source: this because the cell's binding context is the bin
                // item, not the view model; the "." binding passes that item as the command
                // parameter.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ViewModel.BinInformationClickedCommand", source: this));
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

                var grid = new Grid();
                grid.GestureRecognizers.Add(tapGesture);
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                // The icon keeps its natural width, and the star column gives the details the rest
                // of the row.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                var icon = new Label
                {
                    Text = (string)FindResource("Bin"),
                    Style = (Style)FindResource("Icomoon"),
                    FontSize = 26
                };
                // The icon colour comes from BinTypeId through the converter registered in
                // InitializeComponent, so bins of different types are tinted differently.
                icon.SetBinding(Label.TextColorProperty, new Binding("BinTypeId", converter: (IValueConverter)FindResource("BinTypeToColorConverter")));
                grid.Children.Add(icon);

                var details = new StackLayout { Spacing = 10 };
                Grid.SetColumn(details, 1);

                var header = new StackLayout { Orientation = StackOrientation.Horizontal };

                var title = new Label();
                title.SetBinding(Label.TextProperty, new Binding("BinTypeId", converter: (IValueConverter)FindResource("BinTypeToTitleTextConverter")));
                title.SetDynamicResource(Label.TextColorProperty, "Text");
                header.Children.Add(title);

                var moreInfo = new Label
                {
                    Text = GetCopy("BinMoreInfoLinkText"),
                    FontAttributes = FontAttributes.Bold
                };
                moreInfo.SetDynamicResource(Label.TextColorProperty, "Primary");
                header.Children.Add(moreInfo);

                details.Children.Add(header);

                var schedule = new Label { FontAttributes = FontAttributes.Bold };
                schedule.SetBinding(Label.TextProperty, new Binding("CollectionScheduleDescription"));
                schedule.SetDynamicResource(Label.TextColorProperty, "Text");
                details.Children.Add(schedule);

                grid.Children.Add(details);

                return new ViewCell { View = grid };
            });
        }

        /// <summary>
        /// Looks in the page dictionary first and then uses the application dictionary's indexer,
        /// which throws KeyNotFoundException if the key is in neither.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Converters go into Resources first so later lookups can find them, while
        /// EnumerableToVisibilityConverter must come from application resources. The loading grid
        /// is added to rootGrid after the scroll view, so it draws on top of it. The indicator is
        /// scaled 3 on iOS, 1 on Android and 0 elsewhere, which hides it on other platforms.
        /// </summary>
        private void InitializeComponent()
        {
            Resources = new ResourceDictionary();
            Resources.Add("BinTypeToTitleTextConverter", new BinTypeToTitleTextConverter());
            Resources.Add("BinTypeToColorConverter", new BinTypeToColorConverter());
            Resources.Add("CapitalizationConverter", new CapitalizationConverter());
            Resources.Add("ExternalLinkTypeToIconConverter", new ExternalLinkTypeToIconConverter());

            SetDynamicResource(BackgroundColorProperty, "DefaultBackgroundColor");
            Title = GetCopy("MyPlaceTitle");

            var rootGrid = new Grid();

            var scrollView = new ScrollView();
            scrollView.SetDynamicResource(BackgroundColorProperty, "Surface");

            var scrollStack = new StackLayout { Spacing = 0 };
            var contentStack = new StackLayout { Margin = new Thickness(16) };

            // Address
            var addressLabel = new Label { FontAttributes = FontAttributes.Bold };
            addressLabel.SetBinding(Label.TextProperty, "StreetSuburbAddress");
            addressLabel.SetDynamicResource(Label.FontSizeProperty, "HeadingFontSize");
            addressLabel.SetDynamicResource(Label.TextColorProperty, "Text");
            contentStack.Children.Add(addressLabel);

            var addressActions = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var changeAddressLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0, 16, 0, 0)
            };
            changeAddressLabel.SetDynamicResource(Label.TextColorProperty, "Primary");
            changeAddressLabel.Text = GetCopy("MyPlaceChangeAddress");
            var changeAddressTap = new TapGestureRecognizer();
            changeAddressTap.SetBinding(TapGestureRecognizer.CommandProperty, "ChangeAddressClickedCommand");
            changeAddressLabel.GestureRecognizers.Add(changeAddressTap);
            addressActions.Children.Add(changeAddressLabel);

            var removeAddressLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(0, 16, 0, 0)
            };
            removeAddressLabel.SetDynamicResource(Label.TextColorProperty, "Primary");
            removeAddressLabel.Text = GetCopy("MyPlaceRemoveAddress");
            var removeAddressTap = new TapGestureRecognizer();
            removeAddressTap.SetBinding(TapGestureRecognizer.CommandProperty, "RemoveAddressClickedCommand");
            removeAddressLabel.GestureRecognizers.Add(removeAddressTap);
            addressActions.Children.Add(removeAddressLabel);

            contentStack.Children.Add(addressActions);
            contentStack.Children.Add(CreateSeparator());

            // Bin collections
            var binCollectionsRepeater = new RepeaterView<BinCollection> { Spacing = 15 };
            binCollectionsRepeater.SetBinding(RepeaterView<BinCollection>.ItemsSourceProperty, "HomeInfo.BinCollections");
            var binCollectionTemplate = new DataTemplate();
            var binCollectionTemplateLoader = new BinCollectionItemTemplate
            {
                parentValues = new object[] { binCollectionTemplate, binCollectionsRepeater, contentStack, scrollStack, scrollView, rootGrid, this },
                root = this
            };
            ((Xamarin.Forms.Internals.IDataTemplate)binCollectionTemplate).LoadTemplate = binCollectionTemplateLoader.LoadDataTemplate;
            binCollectionsRepeater.SetValue(RepeaterView<BinCollection>.ItemTemplateProperty, binCollectionTemplate);
            contentStack.Children.Add(binCollectionsRepeater);

            // Report bin problem
            var reportBinGrid = new Grid { Padding = new Thickness(0, 10, 0, 10) };
            var reportBinTap = new TapGestureRecognizer();
            reportBinTap.SetBinding(TapGestureRecognizer.CommandProperty, "ReportBinProblemCommand");
            reportBinGrid.GestureRecognizers.Add(reportBinTap);
            reportBinGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            reportBinGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var truckIconLabel = new Label();
            Grid.SetColumn(truckIconLabel, 0);
            truckIconLabel.Text = (string)GetStaticResource("Truck");
            truckIconLabel.Style = (Style)GetStaticResource("Icomoon");
            truckIconLabel.FontSize = 26;
            truckIconLabel.SetDynamicResource(Label.TextColorProperty, "Primary");
            truckIconLabel.VerticalOptions = LayoutOptions.Center;
            reportBinGrid.Children.Add(truckIconLabel);

            var binReplaceLabel = new Label();
            Grid.SetColumn(binReplaceLabel, 1);
            binReplaceLabel.Text = GetCopy("BinReplaceRequest");
            binReplaceLabel.SetDynamicResource(Label.TextColorProperty, "Primary");
            binReplaceLabel.FontAttributes = FontAttributes.Bold;
            binReplaceLabel.VerticalOptions = LayoutOptions.Center;
            reportBinGrid.Children.Add(binReplaceLabel);

            contentStack.Children.Add(reportBinGrid);
            contentStack.Children.Add(CreateSeparator());

            // Notification settings
            var notificationsGrid = new Grid();
            notificationsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            notificationsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            notificationsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            notificationsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var notificationsTap = new TapGestureRecognizer();
            notificationsTap.SetBinding(TapGestureRecognizer.CommandProperty, "NotificationsSettingsClickedCommand");
            notificationsGrid.GestureRecognizers.Add(notificationsTap);

            var notificationsIconLabel = new Label();
            Grid.SetRow(notificationsIconLabel, 0);
            Grid.SetColumn(notificationsIconLabel, 0);
            notificationsIconLabel.Text = (string)GetStaticResource("Notifications");
            notificationsIconLabel.Style = (Style)GetStaticResource("Icomoon");
            notificationsIconLabel.FontSize = 26;
            notificationsIconLabel.SetDynamicResource(Label.TextColorProperty, "NotificationSettingsIconColour");
            notificationsIconLabel.VerticalOptions = LayoutOptions.Center;
            notificationsGrid.Children.Add(notificationsIconLabel);

            var notificationSettingsLabel = new Label();
            Grid.SetRow(notificationSettingsLabel, 0);
            Grid.SetColumn(notificationSettingsLabel, 1);
            notificationSettingsLabel.Text = GetCopy("NotificationSettings");
            notificationSettingsLabel.SetDynamicResource(Label.TextColorProperty, "Text");
            notificationsGrid.Children.Add(notificationSettingsLabel);

            var notificationStatusStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 10
            };
            Grid.SetRow(notificationStatusStack, 1);
            Grid.SetColumn(notificationStatusStack, 1);

            var notificationActiveLabel = new Label { FontAttributes = FontAttributes.Bold };
            notificationActiveLabel.SetBinding(Label.TextProperty, "NotificationActive");
            notificationActiveLabel.SetDynamicResource(Label.TextColorProperty, "Primary");
            notificationStatusStack.Children.Add(notificationActiveLabel);

            var activeLabel = new Label();
            activeLabel.Text = GetCopy("Active");
            activeLabel.FontAttributes = FontAttributes.Bold;
            activeLabel.SetDynamicResource(Label.TextColorProperty, "Primary");
            notificationStatusStack.Children.Add(activeLabel);

            notificationsGrid.Children.Add(notificationStatusStack);
            contentStack.Children.Add(notificationsGrid);
            contentStack.Children.Add(CreateSeparator());

            // Water restrictions
            var waterGrid = new Grid { RowSpacing = 15 };
            waterGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            waterGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            waterGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            waterGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            waterGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var waterIconLabel = new Label();
            Grid.SetRow(waterIconLabel, 0);
            Grid.SetColumn(waterIconLabel, 0);
            waterIconLabel.Text = (string)GetStaticResource("Water");
            waterIconLabel.Style = (Style)GetStaticResource("Icomoon");
            waterIconLabel.FontSize = 26;
            waterIconLabel.SetDynamicResource(Label.TextColorProperty, "WaterRestrictionIcon");
            waterIconLabel.VerticalOptions = LayoutOptions.Center;
            waterGrid.Children.Add(waterIconLabel);

            var waterRestrictionsLabel = new Label();
            Grid.SetRow(waterRestrictionsLabel, 0);
            Grid.SetColumn(waterRestrictionsLabel, 1);
            waterRestrictionsLabel.Text = GetCopy("WaterRestrictions");
            waterRestrictionsLabel.SetDynamicResource(Label.TextColorProperty, "Text");
            waterGrid.Children.Add(waterRestrictionsLabel);

            var restrictionLevelLabel = new Label();
            Grid.SetRow(restrictionLevelLabel, 1);
            Grid.SetColumn(restrictionLevelLabel, 1);
            restrictionLevelLabel.SetBinding(Label.TextProperty, new Binding(
                "HomeInfo.WaterRestrictions.RestrictionLevel",
                converter: (IValueConverter)GetStaticResource("CapitalizationConverter")));
            restrictionLevelLabel.FontAttributes = FontAttributes.Bold;
            restrictionLevelLabel.SetDynamicResource(Label.TextColorProperty, "Text");
            waterGrid.Children.Add(restrictionLevelLabel);

            var sprinklerDaysLabel = new Label();
            Grid.SetRow(sprinklerDaysLabel, 2);
            Grid.SetColumn(sprinklerDaysLabel, 1);
            sprinklerDaysLabel.SetBinding(Label.TextProperty, "HomeInfo.WaterRestrictions.SprinklerDays");
            sprinklerDaysLabel.SetDynamicResource(Label.TextColorProperty, "Text");
            waterGrid.Children.Add(sprinklerDaysLabel);

            contentStack.Children.Add(waterGrid);

            // Water telemetry
            var waterTelemetryRepeater = new RepeaterView<WaterTelemetryDisplay>();
            waterTelemetryRepeater.SetBinding(RepeaterView<WaterTelemetryDisplay>.ItemsSourceProperty, "WaterTelemetryItems");
            waterTelemetryRepeater.Spacing = 15;
            waterTelemetryRepeater.SetBinding(IsVisibleProperty, new Binding(
                "WaterTelemetryItems",
                converter: (IValueConverter)GetStaticResource("EnumerableToVisibilityConverter")));
            waterTelemetryRepeater.Margin = new Thickness(0, 15, 0, 0);
            var waterTelemetryTemplate = new DataTemplate();
            var waterTelemetryTemplateLoader = new WaterTelemetryItemTemplate
            {
                parentValues = new object[] { waterTelemetryTemplate, waterTelemetryRepeater, contentStack, scrollStack, scrollView, rootGrid, this },
                root = this
            };
            ((Xamarin.Forms.Internals.IDataTemplate)waterTelemetryTemplate).LoadTemplate = waterTelemetryTemplateLoader.LoadDataTemplate;
            waterTelemetryRepeater.SetValue(RepeaterView<WaterTelemetryDisplay>.ItemTemplateProperty, waterTelemetryTemplate);
            contentStack.Children.Add(waterTelemetryRepeater);

            // External links
            var externalLinksRepeater = new RepeaterView<ExternalLink>();
            externalLinksRepeater.SetBinding(RepeaterView<ExternalLink>.ItemsSourceProperty, "ExternalLinks");
            externalLinksRepeater.Spacing = 15;
            externalLinksRepeater.SetBinding(IsVisibleProperty, new Binding(
                "ExternalLinks",
                converter: (IValueConverter)GetStaticResource("EnumerableToVisibilityConverter")));
            externalLinksRepeater.Margin = new Thickness(0, 15, 0, 0);
            var externalLinkTemplate = new DataTemplate();
            var externalLinkTemplateLoader = new ExternalLinkItemTemplate
            {
                parentValues = new object[] { externalLinkTemplate, externalLinksRepeater, contentStack, scrollStack, scrollView, rootGrid, this },
                root = this
            };
            ((Xamarin.Forms.Internals.IDataTemplate)externalLinkTemplate).LoadTemplate = externalLinkTemplateLoader.LoadDataTemplate;
            externalLinksRepeater.SetValue(RepeaterView<ExternalLink>.ItemTemplateProperty, externalLinkTemplate);
            contentStack.Children.Add(externalLinksRepeater);

            scrollStack.Children.Add(contentStack);
            scrollView.Content = scrollStack;
            rootGrid.Children.Add(scrollView);

            // Loading overlay
            var loadingGrid = new Grid();
            loadingGrid.SetBinding(IsVisibleProperty, "IsLoading");
            loadingGrid.SetDynamicResource(BackgroundColorProperty, "DefaultBackgroundColor");
            loadingGrid.Opacity = 0.5;

            var activityIndicator = new ActivityIndicator();
            activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoading");
            activityIndicator.SetBinding(IsVisibleProperty, "IsLoading");
            activityIndicator.VerticalOptions = LayoutOptions.Center;
            activityIndicator.HorizontalOptions = LayoutOptions.Center;
            activityIndicator.SetDynamicResource(ActivityIndicator.ColorProperty, "Primary");
            activityIndicator.Scale = Device.RuntimePlatform == Device.iOS
                ? 3d
                : Device.RuntimePlatform == Device.Android ? 1d : 0d;
            loadingGrid.Children.Add(activityIndicator);

            rootGrid.Children.Add(loadingGrid);

            Me = this;
            repeaterWaterTelemetryGroupHeader = waterTelemetryRepeater;

            Content = rootGrid;
        }

        /// <summary>
        /// Gives a one-unit line with 15 units of space above and below it, used between sections.
        /// </summary>
        private static BoxView CreateSeparator()
        {
            var separator = new BoxView { HeightRequest = 1 };
            separator.SetDynamicResource(BoxView.ColorProperty, "SeparatorColour");
            separator.Margin = new Thickness(0, 15, 0, 15);
            return separator;
        }

        private static string GetCopy(string key)
        {
            // Reads localized copy through the CopyExtension markup extension, passing a null
            // service provider.
            return (string)((IMarkupExtension)new CopyExtension { Key = key }).ProvideValue(null);
        }

        /// <summary>
        /// Works like FindResource but does not null-check Resources, so it relies on
        /// InitializeComponent having created the dictionary first.
        /// </summary>
        private object GetStaticResource(string key)
        {
            if (Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Builds one telemetry group: a bold capitalized GroupHeader, with a nested repeater of
        /// that group's GroupData rows beneath it.
        /// </summary>
        ViewCell CreateGroupHeaderCell ()
        {
            var grid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) },
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                },
            };

            var icon = new Label
            {
                Text = (string)GetStaticResource ("Water"),
                Style = (Style)GetStaticResource ("Icomoon"),
                FontSize = 26,
                TextColor = Color.Transparent,
                VerticalOptions = LayoutOptions.Center,
            };
            Grid.SetRow (icon, 0);
            Grid.SetColumn (icon, 0);
            grid.Children.Add (icon);

            var header = new Label
            {
                FontAttributes = FontAttributes.Bold,
            };
            Grid.SetRow (header, 0);
            Grid.SetColumn (header, 1);
            header.SetBinding (Label.TextProperty, new Binding ("GroupHeader", converter: (IValueConverter)GetStaticResource ("CapitalizationConverter")));
            header.SetDynamicResource (Label.TextColorProperty, "Text");
            grid.Children.Add (header);

            var repeaterWaterTelemetryData = new RepeaterView<WaterTelemetryData>
            {
                StyleId = "repeaterWaterTelemetryData",
            };
            Grid.SetRow (repeaterWaterTelemetryData, 1);
            Grid.SetColumn (repeaterWaterTelemetryData, 1);
            repeaterWaterTelemetryData.SetBinding (RepeaterView<WaterTelemetryData>.ItemsSourceProperty, new Binding ("GroupData"));
            // The template factory runs CreateWaterTelemetryItem once for each data row.
            repeaterWaterTelemetryData.SetValue (RepeaterView<WaterTelemetryData>.ItemTemplateProperty, new DataTemplate (CreateWaterTelemetryItem));
            grid.Children.Add (repeaterWaterTelemetryData);

            return new ViewCell { View = grid };
        }

        /// <summary>
        /// Shows a row as name, colon, value and unit; with Spacing 0 and a 5-unit gap after the
        /// colon, Label "Flow", Value "12" and Unit "L" read as "Flow: 12L".
        /// </summary>
        object CreateWaterTelemetryItem()
        {
            var nameLabel = new Label();
            nameLabel.SetBinding(Label.TextProperty, new Binding("Label"));
            nameLabel.SetDynamicResource(Label.TextColorProperty, "Text");

            var separatorLabel = new Label()
            {
                Text = ":",
                Margin = new Thickness(0, 0, 5, 0),
            };
            separatorLabel.SetDynamicResource(Label.TextColorProperty, "Text");

            var valueLabel = new Label();
            valueLabel.SetBinding(Label.TextProperty, new Binding("Value"));
            valueLabel.SetDynamicResource(Label.TextColorProperty, "Text");

            var unitLabel = new Label();
            unitLabel.SetBinding(Label.TextProperty, new Binding("Unit"));
            unitLabel.SetDynamicResource(Label.TextColorProperty, "Text");

            return new ViewCell()
            {
                View = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0,
                    Children =
                    {
                        nameLabel,
                        separatorLabel,
                        valueLabel,
                        unitLabel
                    }
                }
            };
        }

        private ViewCell CreateExternalLinkCell()
        {
            var cell = new ViewCell();

            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var tap = new TapGestureRecognizer();
            // The binding source is the page so the tap reaches the view model's command, and the
            // tapped ExternalLink goes through as its parameter.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ViewModel.ExternalLinkClickedCommand", source: this));
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            grid.GestureRecognizers.Add(tap);

            var iconLabel = new Label();
            Grid.SetColumn(iconLabel, 0);
            // Uses as-casts on FindStaticResource, so a missing converter or style leaves a null
            // here instead of throwing.
            iconLabel.SetBinding(Label.TextProperty, new Binding("Type", converter: FindStaticResource("ExternalLinkTypeToIconConverter") as IValueConverter));
            iconLabel.Style = FindStaticResource("Icomoon") as Style;
            iconLabel.FontSize = 26;
            iconLabel.SetDynamicResource(Label.TextColorProperty, "Primary");
            iconLabel.VerticalOptions = LayoutOptions.Center;
            grid.Children.Add(iconLabel);

            var titleLabel = new Label();
            Grid.SetColumn(titleLabel, 1);
            titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
            titleLabel.VerticalOptions = LayoutOptions.Center;
            titleLabel.SetDynamicResource(Label.TextColorProperty, "Text");
            grid.Children.Add(titleLabel);

            cell.View = grid;
            return cell;
        }

        /// <summary>
        /// Unlike FindResource, this returns null when neither dictionary has the key, and it
        /// tolerates a null Application.Current.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }

        /// <summary>
        /// Each loader's LoadDataTemplate is the delegate the repeater's DataTemplate calls to get
        /// item content; root is set to this page when the loader is created.
        /// </summary>
        private sealed class BinCollectionItemTemplate : TemplateLoader<MyPlacePage>
        {
            /// <summary>
            /// A new bin DataTemplate is built and CreateContent runs its factory once, so each
            /// call returns one new ViewCell.
            /// </summary>
            internal object LoadDataTemplate() => root.CreateBinTemplate().CreateContent();
        }

        private sealed class WaterTelemetryItemTemplate : TemplateLoader<MyPlacePage>
        {
            /// <summary>
            /// Returns one group header cell, which holds its own nested repeater.
            /// </summary>
            internal object LoadDataTemplate() => root.CreateGroupHeaderCell();
        }

        private sealed class ExternalLinkItemTemplate : TemplateLoader<MyPlacePage>
        {
            /// <summary>
            /// Returns one new cell for a single external link.
            /// </summary>
            internal object LoadDataTemplate() => root.CreateExternalLinkCell();
        }
    }
}
