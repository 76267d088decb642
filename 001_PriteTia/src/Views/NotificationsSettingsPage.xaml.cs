using PriteTia.Services;
using PriteTia.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PriteTia.Views
{
    [XamlFilePath("Views/NotificationsSettingsPage.xaml")]
    public partial class NotificationsSettingsPage : BasePage<NotificationsSettingsPageViewModel>
    {
        ToolbarItem _tiDoneToolbarItem;

        public NotificationsSettingsPage()
        {
            InitializeComponent();
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            // Built once per view model and reused, so repeated rebuilds never create duplicates.
            _tiDoneToolbarItem = new ToolbarItem(
                "tiNext",
                string.Empty,
                async () => await ViewModel.DoneButtonCommand.ExecuteAsync(),
                ToolbarItemOrder.Primary, 0)
            {
                Text = Copy.Done
            };

            ReCreateToolbar();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs again on each appearance, so the toolbar is rebuilt after navigating back;
            // before the view model is set the null check skips it.
            ReCreateToolbar();
        }

        private void ReCreateToolbar()
        {
            // The toolbar is cleared only when Done is allowed; otherwise existing items stay
            // untouched.
            if (_tiDoneToolbarItem != null && ViewModel.IsDoneVisible)
            {
                ToolbarItems.Clear();
                ToolbarItems.Add(_tiDoneToolbarItem);
            }
        }
    }
}
