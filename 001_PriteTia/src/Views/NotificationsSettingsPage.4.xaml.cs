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
    public partial class NotificationsSettingsPage : BasePage<NotificationsSettingsPageViewModel> {
        /// <summary>
        /// Loads the notification list layout; card taps go through the page reference Me to
        /// ViewModel.NotificationHistoryClickedCommand.
        /// </summary>
        public NotificationsSettingsPage() => InitializeComponent();
    }
}
