/*
 * Holds the app's configuration as plain settable properties behind IAppSettings: per-platform
 * keys and secrets, base URLs, API version, environment name and the seconds between error
 * dialogs. It has no logic, so unassigned strings stay null and the integer stays zero until
 * something sets them.
 */
using PriteTia.Interfaces;

namespace PriteTia.Services
{
    public class AppSettings : IAppSettings
    {
        public AppSettings()
        {
        }

        public string GoogleAnalyticsId { get; set; }

        public string SeqUrl { get; set; }

        public string SeqApiKey { get; set; }

        public int SecondsBetweenErrorDialogs { get; set; }

        public string BaseUrl { get; set; }

        public string AndroidAppCenterSecret { get; set; }

        public string IosAppCenterSecret { get; set; }

        public string AndroidAppKey { get; set; }

        public string IosAppKey { get; set; }

        public string GoogleMapsWebApiKey { get; set; }

        public string EnvironmentName { get; set; }

        public string ApiVersion { get; set; }

        public string GoogleApiBaseUrl { get; set; }
    }
}
