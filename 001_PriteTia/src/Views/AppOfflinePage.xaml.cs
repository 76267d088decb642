/*
 * Full-screen Xamarin.Forms page for AppOfflineViewModel that hides the navigation bar and gives
 * the view model this page's navigation each time it appears.
 */
using PriteTia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PriteTia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppOfflinePage : BasePage<AppOfflineViewModel>
    {
        public AppOfflinePage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override void OnAppearing()
        {
            // Runs before base.OnAppearing, so the view model already holds navigation when the
            // base class's appearing logic runs.
            this.ViewModel.SetNavigation(this.Navigation);
            base.OnAppearing();
        }
    }
}
