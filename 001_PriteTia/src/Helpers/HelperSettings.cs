/*
 * Wraps a Plugin.Settings ISettings key/value store. Each property reads with GetValueOrDefault,
 * which supplies a default when the key is absent, and writes with AddOrUpdateValue. The key is
 * the property's name via nameof, so renaming a property changes its key and drops the stored
 * value. Objects such as Address and CategoryEvents pass through GetObject and SetObject as JSON
 * strings, where an empty string stands for null. Per-category choices use keys built from a
 * prefix and the category id. Only CategoryEvents is held in memory; every other property reads
 * the store on each access.
 */
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;
using PriteTia.Interfaces;
using PriteTia.Models;
using Xamarin.Forms;

namespace PriteTia.Helpers
{
    /// <summary>
    /// The user's preferences and the device's state, kept in the Plugin.Settings store under the
    /// property names. Objects are stored as JSON.
    /// </summary>
    public class HelperSettings : IHelperSettings
    {
        private readonly ISettings _settings;
        /// <summary>
        /// Cache for CategoryEvents. It is filled on first read or on set, and is never cleared.
        /// </summary>
        private ObservableCollection<PublicEventModel> _categoryEvents;

        public HelperSettings(ISettings settings)
        {
            _settings = settings;
        }

        /// <summary>
        /// Exposes the raw store, so callers can read or write keys past these typed properties.
        /// </summary>
        public ISettings AppSettings => _settings;

        /// <summary>
        /// Read once and then kept, so changes made to the collection in place are seen by later
        /// readers; they are stored when the property is next set.
        /// </summary>
        public ObservableCollection<PublicEventModel> CategoryEvents
        {
            // First read: the field is null, so the JSON is loaded. An absent key or empty string
            // gives null, and a new empty collection is used instead. Either result is cached. The
            // empty collection is not written to the store until it is assigned.
            get => _categoryEvents ??= GetObject<ObservableCollection<PublicEventModel>>(nameof(CategoryEvents)) ?? new ObservableCollection<PublicEventModel>();
            set
            {
                _categoryEvents = value;
                // Assigning null stores an empty string and caches null, so the next read creates
                // and caches a fresh empty collection.
                SetObject(nameof(CategoryEvents), value);
            }
        }

        public string DeviceKey
        {
            get => _settings.GetValueOrDefault(nameof(DeviceKey), string.Empty);
            set => _settings.AddOrUpdateValue(nameof(DeviceKey), value);
        }

        public bool BinNotificationAvailable
        {
            get => _settings.GetValueOrDefault(nameof(BinNotificationAvailable), false);
            set => _settings.AddOrUpdateValue(nameof(BinNotificationAvailable), value);
        }

        public Address Address
        {
            // Deserialized anew on every read, so changes to the returned Address are not stored
            // unless it is assigned back. A missing key gives null.
            get => GetObject<Address>(nameof(Address));
            set => SetObject(nameof(Address), value);
        }

        public bool WaterRestrictionPreference
        {
            get => _settings.GetValueOrDefault(nameof(WaterRestrictionPreference), false);
            set => _settings.AddOrUpdateValue(nameof(WaterRestrictionPreference), value);
        }

        public bool CouncilJobsPreference
        {
            get => _settings.GetValueOrDefault(nameof(CouncilJobsPreference), false);
            set => _settings.AddOrUpdateValue(nameof(CouncilJobsPreference), value);
        }

        public bool AdhocAlertsPreference
        {
            get => _settings.GetValueOrDefault(nameof(AdhocAlertsPreference), false);
            set => _settings.AddOrUpdateValue(nameof(AdhocAlertsPreference), value);
        }

        public bool BinNightPreference
        {
            get => _settings.GetValueOrDefault(nameof(BinNightPreference), false);
            set => _settings.AddOrUpdateValue(nameof(BinNightPreference), value);
        }

        public bool OnboardingViewed
        {
            get => _settings.GetValueOrDefault(nameof(OnboardingViewed), false);
            set => _settings.AddOrUpdateValue(nameof(OnboardingViewed), value);
        }

        public bool NotificationsViewed
        {
            get => _settings.GetValueOrDefault(nameof(NotificationsViewed), false);
            set => _settings.AddOrUpdateValue(nameof(NotificationsViewed), value);
        }

        public bool TTDOnboardingViewed
        {
            get => _settings.GetValueOrDefault(nameof(TTDOnboardingViewed), false);
            set => _settings.AddOrUpdateValue(nameof(TTDOnboardingViewed), value);
        }

        public bool HomeAddressSet
        {
            get => _settings.GetValueOrDefault(nameof(HomeAddressSet), false);
            set => _settings.AddOrUpdateValue(nameof(HomeAddressSet), value);
        }

        public string PushTokenRegistration
        {
            get => _settings.GetValueOrDefault(nameof(PushTokenRegistration), string.Empty);
            set => _settings.AddOrUpdateValue(nameof(PushTokenRegistration), value);
        }

        public string PushTokenRegistrationDate
        {
            get => _settings.GetValueOrDefault(nameof(PushTokenRegistrationDate), string.Empty);
            set => _settings.AddOrUpdateValue(nameof(PushTokenRegistrationDate), value);
        }

        public double MapInitialZoomLevel
        {
            // Uses the same default as ExtendedMap.MapInitialZoomLevelProperty.
            get => _settings.GetValueOrDefault(nameof(MapInitialZoomLevel), Constants.DefaultGoogleMapsCameraZoom);
            set => _settings.AddOrUpdateValue(nameof(MapInitialZoomLevel), value);
        }

        /// <summary>
        /// Null until the category has been switched on or off.
        /// </summary>
        public bool? GetCategorySelection(int categoryId)
        {
            // For example, categoryId 5 gives the key "CategorySelection_5".
            var key = $"CategorySelection_{categoryId}";
            // Contains tells "never set" apart from a stored false. Once the key exists, the true
            // fallback is never used.
            return _settings.Contains(key) ? _settings.GetValueOrDefault(key, true) : (bool?)null;
        }

        public void SetCategorySelection(int categoryId, bool state)
        {
            _settings.AddOrUpdateValue($"CategorySelection_{categoryId}", state);
        }

        public bool GetPublicEventCategorySelection(int categoryId, bool defaultState)
        {
            // A separate key prefix from GetCategorySelection, so the two selections are stored
            // independently. The caller supplies the default for categories that were never set.
            return _settings.GetValueOrDefault($"PublicEventCategorySelection_{categoryId}", defaultState);
        }

        public void SetPublicEventCategorySelection(int categoryId, bool state)
        {
            _settings.AddOrUpdateValue($"PublicEventCategorySelection_{categoryId}", state);
        }

        public bool AppOfflineShown
        {
            get => _settings.GetValueOrDefault(nameof(AppOfflineShown), false);
            set => _settings.AddOrUpdateValue(nameof(AppOfflineShown), value);
        }

        public string ReportAProblemEmail
        {
            get => _settings.GetValueOrDefault(nameof(ReportAProblemEmail), string.Empty);
            set => _settings.AddOrUpdateValue(nameof(ReportAProblemEmail), value);
        }

        public string ReportAProblemName
        {
            get => _settings.GetValueOrDefault(nameof(ReportAProblemName), string.Empty);
            set => _settings.AddOrUpdateValue(nameof(ReportAProblemName), value);
        }

        public string FeedbackEmail
        {
            get => _settings.GetValueOrDefault(nameof(FeedbackEmail), string.Empty);
            set => _settings.AddOrUpdateValue(nameof(FeedbackEmail), value);
        }

        public string ReportAProblemPhoneNumber
        {
            get => _settings.GetValueOrDefault(nameof(ReportAProblemPhoneNumber), string.Empty);
            set => _settings.AddOrUpdateValue(nameof(ReportAProblemPhoneNumber), value);
        }

        public bool LoadingDeviceKey
        {
            get => _settings.GetValueOrDefault(nameof(LoadingDeviceKey), false);
            set => _settings.AddOrUpdateValue(nameof(LoadingDeviceKey), value);
        }

        public Theme AppThemePreference
        {
            // The theme is stored as its integer value. Reading casts the number back without
            // checking that it names a defined member.
            get => (Theme)_settings.GetValueOrDefault(nameof(AppThemePreference), (int)Theme.Default);
            set => _settings.AddOrUpdateValue(nameof(AppThemePreference), (int)value);
        }

        /// <summary>
        /// True when the device reports a light or dark theme the app can follow.
        /// </summary>
        public bool HasDefaultThemeOption => Application.Current.RequestedTheme != OSAppTheme.Unspecified;

        public bool AutoTheme
        {
            get => _settings.GetValueOrDefault(nameof(AutoTheme), false);
            set => _settings.AddOrUpdateValue(nameof(AutoTheme), value);
        }

        public string LastSessionCheckDate
        {
            // Kept as a string in whatever format callers write; empty when it was never set.
            get => _settings.GetValueOrDefault(nameof(LastSessionCheckDate), string.Empty);
            set => _settings.AddOrUpdateValue(nameof(LastSessionCheckDate), value);
        }

        private T GetObject<T>(string key) where T : class
        {
            var json = _settings.GetValueOrDefault(key, string.Empty);
            // An absent key and a stored empty string both give null, without calling the
            // deserializer.
            return string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<T>(json);
        }

        private void SetObject(string key, object value)
        {
            // Null is stored as an empty string rather than by removing the key. GetObject maps
            // that empty string back to null.
            _settings.AddOrUpdateValue(key, value == null ? string.Empty : JsonConvert.SerializeObject(value));
        }
    }
}
