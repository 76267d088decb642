/*
 * A map-type toggle frame: tapping its street or satellite part sets MapType, and every change,
 * from a tap or a binding, shows ImgStreet with a black border unless the type is Street.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;

namespace PriteTia.CustomControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapSatelliteViewButton : Frame
    {
        public static readonly BindableProperty MapTypeProperty =
                                                   BindableProperty.Create(nameof(MapType), typeof(MapType), typeof(MapSatelliteViewButton),
                                                   MapType.Street, propertyChanged: OnMapTypePropertyChanged, defaultBindingMode: BindingMode.OneWay);

        public MapSatelliteViewButton()
        {
            InitializeComponent();
        }

        public MapType MapType
        {
            get => (MapType)GetValue(MapTypeProperty);
            set
            {
                // Re-entry from OnMapTypePropertyChanged stops here, because SetValue with an
                // unchanged value raises no change callback.
                SetValue(MapTypeProperty, value);
                ImgStreet.IsVisible = value != MapType.Street;
                BorderColor = ImgStreet.IsVisible ? Color.Black : Color.White;
            }
        }

        /// <summary>
        /// Bindings call SetValue directly and skip the CLR setter, so this callback routes them
        /// through it to refresh the image and border.
        /// </summary>
        static void OnMapTypePropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            MapSatelliteViewButton mapSatView = bindable as MapSatelliteViewButton;

            if (mapSatView != null && newvalue is MapType)
            {
                mapSatView.MapType = (MapType)newvalue;
            }
        }

        void OnStreetViewTapped(object sender, EventArgs e)
        {
            MapType = MapType.Street;
        }

        void OnSatelliteViewTapped(object sender, EventArgs e)
        {
            // The satellite choice sets Hybrid, which is not Street, so ImgStreet becomes visible
            // with a black border.
            MapType = MapType.Hybrid;
        }
    }
}
