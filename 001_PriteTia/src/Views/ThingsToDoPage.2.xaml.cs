using System.Reactive.Linq;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using MvvmCross;
using MvvmCross.Base;
using PriteTia.CustomControls;
using PriteTia.CustomEventArgs;
using PriteTia.Models;
using PriteTia.Services;
using PriteTia.ViewModels;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BindablePropertyChangingEventArgs = PriteTia.CustomEventArgs.BindablePropertyChangingEventArgs;
using Position = Xamarin.Forms.GoogleMaps.Position;
using GoogleMapsExtension = Xamarin.Forms.GoogleMaps.Extensions;

namespace PriteTia.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ThingsToDoPage : BasePage<ThingsToDoViewModel> {

        #region BindableProperties

        /// <summary>
        /// `new` hides any inherited field of the same name, so references through ThingsToDoPage
        /// get this property. Defaults to 0 until a height is set or bound.
        /// </summary>
        public static new readonly BindableProperty NavigationBarHeightProperty =
            BindableProperty.Create("NavigationBarHeight",
                                    typeof(double),
                                    typeof(ThingsToDoPage),
                                    0d,
                                    BindingMode.TwoWay
            );

        /// <summary>
        /// Defaults to 270 so the picture area in the bottom sheet has a height before anything is
        /// bound. TwoWay means a value the page sets is pushed back to the bound source.
        /// </summary>
        public static new readonly BindableProperty BottomSheetPictureHeightProperty =
            BindableProperty.Create("BottomSheetPictureHeight",
                                    typeof(double),
                                    typeof(ThingsToDoPage),
                                    270d,
                                    BindingMode.TwoWay
            );

        /// <summary>
        /// Both address flags default to false, so the address shows in neither the header nor the
        /// body until one is set.
        /// </summary>
        public static new readonly BindableProperty IsBodyAddressVisibleProperty =
            BindableProperty.Create("IsBodyAddressVisible",
                                    typeof(bool),
                                    typeof(ThingsToDoPage),
                                    false,
                                    BindingMode.TwoWay
            );

        /// <summary>
        /// TwoWay, like the body flag, so the view model sees placement changes the page makes.
        /// </summary>
        public static new readonly BindableProperty IsHeaderAddressVisibleProperty =
           BindableProperty.Create("IsHeaderAddressVisible",
                                   typeof(bool),
                                   typeof(ThingsToDoPage),
                                   false,
                                   BindingMode.TwoWay
           );

        #endregion
        
    }
}
