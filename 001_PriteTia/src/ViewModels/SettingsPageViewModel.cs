/*
 * Ties the settings page to the theme service. Both properties start from the service's stored
 * values, and each change is written straight back. Turning auto theme on also moves the selected
 * theme to match the system's requested theme.
 */
using MvvmCross.Logging;
using MvvmCross.Navigation;
using PriteTia.Interfaces;
using PriteTia.Models;
using Xamarin.Forms;

namespace PriteTia.ViewModels
{
    public class SettingsPageViewModel : BaseViewModel
    {
        private readonly IThemeService _themeService;
        private Theme _selectedTheme;
        private bool _autoTheme;

        public SettingsPageViewModel(IStatusBarService statusBarService, INetworkService networkService, IMvxNavigationService navigationService, IMvxLog mvxLog, IThemeService themeService) : base(statusBarService, networkService, navigationService, mvxLog)
        {
            _themeService = themeService;
            _selectedTheme = _themeService.AppThemePreference;
            _autoTheme = _themeService.AutoTheme;
        }

        public Theme SelectedTheme
        {
            get => _selectedTheme;

            // The callback runs only when the value really changes, so the service is written once
            // per change.
            set => SetProperty(ref _selectedTheme, value, () =>
            {
                _themeService.AppThemePreference = value;
            });
        }

        public bool AutoTheme
        {
            get => _autoTheme;

            set => SetProperty(ref _autoTheme, value, () =>
            {
                _themeService.AutoTheme = value;

                // If setting to auto theme and the auto theme != SelectedTheme then set
                // them equal
                if (_themeService.AutoTheme)
                {
                    // Compares the enum names as text, so a Dark system against a Light selection
                    // differs and SelectedTheme becomes Dark. Any other system value, or no
                    // current application, gives Light. Going through the property also saves the
                    // new value to the service.
                    if (Application.Current?.RequestedTheme.ToString() != SelectedTheme.ToString())
                        SelectedTheme = Application.Current?.RequestedTheme == OSAppTheme.Dark ? Theme.Dark : Theme.Light;
                }
                
            });
        }
    }
}
