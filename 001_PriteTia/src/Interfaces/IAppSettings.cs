/*
 * Configuration values the app reads: analytics and logging endpoints, per-platform App Center
 * secrets and app keys, API base URL and version, environment name, Google settings, and the error
 * dialog interval.
 */
namespace PriteTia.Interfaces
{
    public interface IAppSettings
    {
        string GoogleAnalyticsId { get; set; }

        string SeqUrl { get; set; }

        string SeqApiKey { get; set; }

        int SecondsBetweenErrorDialogs { get; set; }

        string BaseUrl { get; set; }

        string AndroidAppCenterSecret { get; set; }

        string IosAppCenterSecret { get; set; }

        string AndroidAppKey { get; set; }

        string IosAppKey { get; set; }

        string GoogleMapsWebApiKey { get; set; }

        string EnvironmentName { get; set; }

        string ApiVersion { get; set; }

        string GoogleApiBaseUrl { get; set; }
    }
}
