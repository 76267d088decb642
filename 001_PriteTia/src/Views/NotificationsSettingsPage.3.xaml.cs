using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PriteTia.ViewModels;

namespace PriteTia.Views {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NotificationsSettingsPage : BasePage<NotificationsSettingsPageViewModel>
	{
		public NotificationsSettingsPage()
		{
			InitializeComponent();
			// This sets the caption of the back button shown on pages pushed on top of this one.
			NavigationPage.SetBackButtonTitle(this, PageTitles[AppPageType.INTRODUCTION]);
		}
    }
}
