/*
 * Keeps the theme radio buttons, the auto switch and the view model's SelectedTheme in step in
 * both directions. Taps and radio changes write a theme to the view model and turn the auto switch
 * off, while view-model changes flow back through CheckRadioButton.
 */
using PriteTia.Models;
using PriteTia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PriteTia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : BasePage<SettingsPageViewModel>
    {
        /// <summary>
        /// While false, radio CheckedChanged events only move the UI and do not write back to the
        /// view model.
        /// </summary>
        private bool _setTheme = true;

        public SettingsPage()
        {
            InitializeComponent();
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            // Shows the theme the newly set view model already holds.
            CheckRadioButton();
        }

        protected override void OnViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnViewModelPropertyChanged(sender, e);

            if (e.PropertyName == nameof(ViewModel.SelectedTheme))
            {
                CheckRadioButton();
            }
        }

        private void UseLightTheme_Tapped(object sender, System.EventArgs e)
        {
            rbLightTheme.IsChecked = true;
            // Checking the radio above also fires OnThemeRadioButtonCheckedChanged, which sets the
            // same theme again while _setTheme is true.
            swAuto.IsToggled = false;
            ViewModel.SelectedTheme = Theme.Light;
        }

        private void UseDarkTheme_Tapped(object sender, System.EventArgs e)
        {
            rbDarkTheme.IsChecked = true;
            swAuto.IsToggled = false;
            ViewModel.SelectedTheme = Theme.Dark;
        }

        private void OnThemeRadioButtonCheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            var rb = sender as RadioButton;

            if (_setTheme)
            {
                // Parses the radio's Content text case-insensitively, so Content "dark" gives
                // Theme.Dark.
                ViewModel.SelectedTheme = (Theme)Theme.Parse(typeof(Theme), rb.Content.ToString(), true);
                swAuto.IsToggled = false;
            }
        }

        private void CheckRadioButton()
        {
            // Setting IsChecked below raises CheckedChanged, and this flag stops that event from
            // writing the theme back.
            _setTheme = false;
            switch (ViewModel.SelectedTheme)
            {
                case Theme.Light:
                    rbLightTheme.IsChecked = true;
                    break;
                case Theme.Dark:
                    rbDarkTheme.IsChecked = true;
                    break;
                // Any theme other than Light or Dark shows the light radio as checked.
                default:
                    // default theme
                    rbLightTheme.IsChecked = true;
                    break;
            }
            _setTheme = true;
        }
    }
}
