using PriteTia.Converters;
using PriteTia.CustomControls;
using PriteTia.Models;
using PriteTia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PriteTia.Views
{
    public partial class MyPlacePage : BasePage<MyPlacePageViewModel>
    {
        /// <summary>
        /// Builds the page in code; the loading grid is added to rootGrid last so it draws over the
        /// scroll view while IsLoading is true.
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

        private static BoxView CreateSeparator()
        {
            var separator = new BoxView { HeightRequest = 1 };
            separator.SetDynamicResource(BoxView.ColorProperty, "SeparatorColour");
            separator.Margin = new Thickness(0, 15, 0, 15);
            return separator;
        }

        private static string GetCopy(string key)
        {
            // Passes a null service provider.
            return (string)((IMarkupExtension)new CopyExtension { Key = key }).ProvideValue(null);
        }

        /// <summary>
        /// Page resources shadow application resources with the same key; a key missing from both
        /// makes the application dictionary indexer throw.
        /// </summary>
        private object GetStaticResource(string key)
        {
            if (Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            return Application.Current.Resources[key];
        }
    }
}
