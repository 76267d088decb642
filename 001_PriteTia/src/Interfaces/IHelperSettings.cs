using System.Collections.ObjectModel;
using PriteTia.Models;
using Plugin.Settings.Abstractions;

namespace PriteTia.Interfaces
{
    /// <summary>
    /// Persisted user preferences and device state.
    /// </summary>
    public interface IHelperSettings
    {
        ISettings AppSettings { get; }

        ObservableCollection<PublicEventModel> CategoryEvents { get; set; }

        /// <summary>
        /// LoadingDeviceKey is kept alongside the device key.
        /// </summary>
        string DeviceKey { get; set; }

        bool BinNotificationAvailable { get; set; }

        Address Address { get; set; }

        bool WaterRestrictionPreference { get; set; }

        bool CouncilJobsPreference { get; set; }

        bool AdhocAlertsPreference { get; set; }

        bool BinNightPreference { get; set; }

        bool OnboardingViewed { get; set; }

        bool NotificationsViewed { get; set; }

        bool TTDOnboardingViewed { get; set; }

        bool HomeAddressSet { get; set; }

        string PushTokenRegistration { get; set; }

        /// <summary>
        /// The registration date is stored as a string, not as a DateTime.
        /// </summary>
        string PushTokenRegistrationDate { get; set; }

        /// <summary>
        /// This zoom level is persisted, unlike the fixed default in Constants.
        /// </summary>
        double MapInitialZoomLevel { get; set; }

        void SetCategorySelection(int categoryId, bool state);
        /// <summary>
        /// Returns a nullable value; the public-event version below takes a fallback value instead.
        /// </summary>
        bool? GetCategorySelection(int categoryId);
        void SetPublicEventCategorySelection(int categoryId, bool state);
        bool GetPublicEventCategorySelection(int categoryId, bool defaultState);

        bool AppOfflineShown { get; set; }

        string ReportAProblemEmail { get; set; }

        string ReportAProblemName { get; set; }

        string FeedbackEmail { get; set; }

        string ReportAProblemPhoneNumber { get; set; }

        bool LoadingDeviceKey { get; set; }

        /// <summary>
        /// Theme.Default is both the first member and default(Theme), so a preference that was
        /// never set reads as Default.
        /// </summary>
        Theme AppThemePreference { get; set; }

        bool HasDefaultThemeOption { get; }

        /// <summary>
        /// Gets or sets whether the device theme setting should be used to initiate theme load.
        /// </summary>
        bool AutoTheme { get; set; }

        /// <summary>
        /// The Date of the most recent session check. This is used to determine whether or not the session check ran today
        /// </summary>
        string LastSessionCheckDate { get; set; }
    }
}
