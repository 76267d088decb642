using System.Reactive.Linq;

using FFImageLoading.Forms;

using MvvmCross.Forms.Presenters.Attributes;

using PriteTia.ViewModels;

using ReactiveUI;

using Splat;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;

using PriteTia.Helpers;


namespace PriteTia.Views
{
    public partial class HomePage : BasePage<HomePageViewModel>
    {
        /// <summary>
        /// Backing store for MyPlaceText; defaults to Copy.SetupMyPlace until bound, and TwoWay
        /// lets the page push edits back to the source.
        /// </summary>
        public static readonly BindableProperty MyPlaceTextProperty = BindableProperty.Create(nameof(MyPlaceText), typeof(string), typeof(HomePage), Copy.SetupMyPlace, BindingMode.TwoWay);
        /// <summary>
        /// Starts false, so the page treats no home address as set until a binding supplies one.
        /// </summary>
        public static readonly BindableProperty IsHomeAddressSetProperty = BindableProperty.Create(nameof(IsHomeAddressSet), typeof(bool), typeof(HomePage), false, BindingMode.TwoWay);
    }
}
