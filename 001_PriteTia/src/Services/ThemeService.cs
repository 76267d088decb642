/*
 * Applies the light or dark resource dictionary to the running app, keeps the user's theme
 * preference in IHelperSettings, and tells listeners when the applied theme changes. Initialize
 * must be called first: it subscribes to OS theme changes and forces the stored preference to be
 * applied. SetAppTheme resolves Default to the OS theme, swaps the merged dictionaries and sets
 * the status bar colour. It then raises the static PreferenceChanged event and a "ModeChanged"
 * message on the main thread.
 */
using System;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Logging;
using PriteTia.Interfaces;
using PriteTia.Models;
using PriteTia.Themes;
using Xamarin.Forms;

namespace PriteTia.Services
{
    public class ThemeService : IThemeService
    {
        private readonly IHelperSettings _helperSettings;
        private readonly IMvxLog _mvxLog;

        public ThemeService(IHelperSettings helperSettings, IMvxLog mvxLog)
        {
            _helperSettings = helperSettings;
            _mvxLog = mvxLog;
        }

        /// <summary>
        /// Called when the user changes the theme setting within the app.
        /// </summary>
        public static event EventHandler<Theme> PreferenceChanged;
        
        public bool IsLightTheme(Theme theme)
        {
            // Default follows the OS theme, so with no current Application, or an unspecified OS
            // theme, Default counts as neither light nor dark.
            return theme == Theme.Light || (theme == Theme.Default && Application.Current?.RequestedTheme == OSAppTheme.Light);
        }

        public bool IsDarkTheme(Theme theme)
        {
            return theme == Theme.Dark || (theme == Theme.Default && Application.Current?.RequestedTheme == OSAppTheme.Dark);
        }

        public Theme AppThemePreference
        {
            get
            {
                return _helperSettings.AppThemePreference;
            }

            set
            {
                // Only set the preferences value AFTER the theme has been set.
                // If the app ends up crashing while setting certain elements, and you've already set the preference, 
                // then the user will be trapped on a broken version of the app with no way to escape.
                SetAppTheme(value);
                // SetAppTheme does nothing when the theme equals the stored preference, so storing
                // before it would turn every change into a no-op.
                _helperSettings.AppThemePreference = value;
                // Each preference change rebuilds the app-state categories cache.
                Mvx.IoCProvider.Resolve<IAppStateService>().RecreateCategoriesCache();
            }
        }

        public bool AutoTheme
        {
            get
            {
                return _helperSettings.AutoTheme;
            }
            
            set
            {
                _helperSettings.AutoTheme = value;
                // The activity follows the system (or the preference again) before anyone reads RequestedTheme.
                MessagingCenter.Send<object, Theme>(this, "ModeChanged", AppThemePreference);
            }
        }
        
        public Task Initialize()
        {
            if (Application.Current != null)
            {
                Application.Current.RequestedThemeChanged += HandleRequestedThemeChanged;
            }
            
            // Forced, since the stored preference would otherwise match itself and be skipped.
            return SetAppTheme(AppThemePreference, true);
        }

        public Task SetAppTheme(Theme theme, bool forceTheme = false)
        {
            if (Application.Current == null)
            {
                return Task.CompletedTask;
            }

            // Not forced and equal to the stored value is taken to mean the theme is already
            // applied.
            if (theme == AppThemePreference && !forceTheme)
            {
                return Task.CompletedTask;
            }

            return Device.InvokeOnMainThreadAsync(() =>
            {
                var mergedDictionaries = Application.Current.Resources.MergedDictionaries;
                // Any OS value other than Dark, including Unspecified, resolves to Light.
                if (theme == Theme.Default)
                {
                    // get the themes configured RequestedTheme and apply that
                    theme = Application.Current.RequestedTheme == OSAppTheme.Dark ? Theme.Dark : Theme.Light;
                }
                if (mergedDictionaries != null)
                {
                    // Clears every merged dictionary, not only a previous theme, so the theme
                    // becomes the only merged dictionary.
                    mergedDictionaries.Clear();
                    ResourceDictionary darkLightTheme = theme == Theme.Dark ? new DarkTheme() : new LightTheme() as ResourceDictionary;
                    mergedDictionaries.Add(darkLightTheme);
                    // Goes back through the AppThemePreference setter, so this re-enters
                    // SetAppTheme with the resolved value and rebuilds the categories cache.
                    AppThemePreference = theme;
                    // The new dictionary must define StatusBarBackgroundColor as an
                    // OnPlatform<Color>; the second argument is true for every theme but Dark.
                    Mvx.IoCProvider.Resolve<IStatusBarService>()?.SetStatusBarColor((Color)(OnPlatform<Color>)Application.Current.Resources["StatusBarBackgroundColor"], theme != Theme.Dark);
                    _mvxLog.Debug("Theme Changed: {0}", new System.Collections.Generic.Dictionary<string, string>() {{ "Theme", theme.ToString() },{"RequestedTheme", Application.Current.RequestedTheme.ToString()}});
                    OnPreferenceChanged(theme);
                }
            });
        }

        /// <summary>
        /// Subscribed in Initialize and raised when the OS theme changes.
        /// </summary>
        private async void HandleRequestedThemeChanged(object sender, AppThemeChangedEventArgs e)
        {
            // Only apply
            if (AppThemePreference == Theme.Default)
            {
                await SetAppTheme(Theme.Default);
            }
        }

        private void OnPreferenceChanged(Theme theme)
        {
            // Listeners run on the main thread, after the dictionaries have been swapped.
            Device.InvokeOnMainThreadAsync(() =>
            {
                PreferenceChanged?.Invoke(this, theme);
                // https://github.com/xamarin/Xamarin.Forms/issues/1054
                MessagingCenter.Send<object, Theme>(this, "ModeChanged", theme);
            });
        }
    }
}
