using MvvmCross.Forms.Views;
using PriteTia.CustomControls;
using PriteTia.Models;
using PriteTia.ViewModels;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PriteTia.Views
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class MyPlacePage : BasePage<MyPlacePageViewModel>
    {
        public MyPlacePage () => InitializeComponent ();

        /// <summary>
        /// This is an async void event handler. Only headers bound to a
        /// ListViewGroup&lt;WaterTelemetryData&gt; toggle a favourite; taps on anything else are
        /// ignored.
        /// </summary>
        async void StockListView_GroupHeaderTapped (object sender, ItemTappedEventArgs e)
        {
            if (e.Item is ListViewGroup<WaterTelemetryData> station)
            {
                await this.ViewModel.ToggleStationFavorite (station);
            }
        }

        /// <summary>
        /// Looks in the page's own resources first, then falls back to the application's. The
        /// application indexer throws if the key exists in neither place.
        /// </summary>
        object GetStaticResource (string key) =>
            Resources != null && Resources.TryGetValue (key, out var value) ? value : Application.Current.Resources[key];

        ViewCell CreateGroupHeaderCell ()
        {
            // The icon sits in the Auto-width column and the rest fills the star column. This way
            // the readings in row 1 line up under the station name, not under the icon.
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
            // Binds to the group's GroupHeader and capitalises it through the converter.
            header.SetBinding (Label.TextProperty, new Binding ("GroupHeader", converter: (IValueConverter)GetStaticResource ("CapitalizationConverter")));
            // Uses a dynamic resource so the text colour follows runtime changes to the "Text"
            // resource.
            header.SetDynamicResource (Label.TextColorProperty, "Text");
            grid.Children.Add (header);

            var repeaterWaterTelemetryData = new RepeaterView<WaterTelemetryData>
            {
                StyleId = "repeaterWaterTelemetryData",
            };
            Grid.SetRow (repeaterWaterTelemetryData, 1);
            Grid.SetColumn (repeaterWaterTelemetryData, 1);
            // Each reading repeats from the same group's GroupData.
            repeaterWaterTelemetryData.SetBinding (RepeaterView<WaterTelemetryData>.ItemsSourceProperty, new Binding ("GroupData"));
            repeaterWaterTelemetryData.SetValue (RepeaterView<WaterTelemetryData>.ItemTemplateProperty, new DataTemplate (CreateWaterTelemetryItem));
            grid.Children.Add (repeaterWaterTelemetryData);

            return new ViewCell { View = grid };
        }
    }
}
