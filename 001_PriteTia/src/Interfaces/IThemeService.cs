using System.Threading.Tasks;
using PriteTia.Models;

namespace PriteTia.Interfaces
{
    /// <summary>
    /// Handles the persistence of the theme preference
    /// </summary>
    public interface IThemeService
    {
        /// <summary>
        /// Initializes the theme service. This is responsible for setting the application theme to the stored theme.
        /// </summary>
        Task Initialize();

        /// <summary>
        /// Sets the application theme.
        /// </summary>
        /// <param name="theme">The theme to be selected.</param>
        /// <param name="forceTheme">Flag to force the theme to be set if the theme does not change. This does not affect the user selected theme preference.</param>
        Task SetAppTheme(Theme theme, bool forceTheme = false);

        /// <summary>
        /// Gets or sets the user selected theme preference.
        /// </summary>
        Theme AppThemePreference { get; set; }

        /// <summary>
        /// Gets or sets whether the device theme setting should be used to initiate theme load.
        /// </summary>
        bool AutoTheme { get; set; }

        /// <summary>
        /// Returns whether the given theme is in the light theme. This checks against the resource dictionaries loaded.
        /// </summary>
        /// <param name="theme">The theme to check availability of.</param>
        bool IsLightTheme(Theme theme);

        /// <summary>
        /// Returns whether the given theme is in the dark theme. This checks against the resource dictionaries loaded.
        /// </summary>
        /// <param name="theme">The theme to check availability of.</param>
        bool IsDarkTheme(Theme theme);
    }
}
