/*
 * Declares a page shown animated and without a wrapping navigation page, typed to
 * AppEnabledErrorPageViewModel through its BasePage base class.
 */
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
    public partial class AppEnabledErrorPage : BasePage<AppEnabledErrorPageViewModel> {
        /// <summary>
        /// InitializeComponent builds the controls declared in this page's XAML.
        /// </summary>
        public AppEnabledErrorPage() => InitializeComponent();
    }
}
