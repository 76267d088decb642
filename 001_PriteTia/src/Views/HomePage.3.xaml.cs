using Acr.UserDialogs;
using PriteTia.Helpers;
using PriteTia.ViewModels;
using MvvmCross;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Navigation;
using Plugin.Messaging;
using ReactiveUI;
using Xamarin.Forms;

namespace PriteTia.Views {
    [MvxContentPagePresentation(WrapInNavigationPage = false, Animated = true)]
    public partial class HomePage : BasePage<HomePageViewModel> {
        /// <summary>
        /// Only loads the XAML layout; HomePage binds title, body and sent time to
        /// HomePageViewModel.
        /// </summary>
        public HomePage() => InitializeComponent();
    }
}
