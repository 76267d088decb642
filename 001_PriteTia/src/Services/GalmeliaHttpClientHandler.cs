using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace PriteTia.Services
{
    /// <summary>
    /// Adds the app key, the device key (once the device has one) and the API version to every
    /// council API request. The values are read per request, so a device key stored after the
    /// first call is sent from the next call on.
    /// </summary>
    public class GalmeliaHttpClientHandler : HttpClientHandler
    {
        public const string AppKeyHeader = "X-App-Key";
        public const string DeviceKeyHeader = "X-Device-Key";
        public const string ApiVersionHeader = "X-Api-Version";

        private readonly Func<string> _appKey;
        private readonly Func<string> _deviceKey;
        private readonly Func<string> _apiVersion;

        public GalmeliaHttpClientHandler(Func<string> appKey, Func<string> deviceKey, Func<string> apiVersion)
        {
            _appKey = appKey;
            _deviceKey = deviceKey;
            _apiVersion = apiVersion;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            request.Headers.TryAddWithoutValidation(AppKeyHeader, _appKey());

            var deviceKey = _deviceKey();
            if (!string.IsNullOrEmpty(deviceKey))
            {
                request.Headers.TryAddWithoutValidation(DeviceKeyHeader, deviceKey);
            }

            request.Headers.TryAddWithoutValidation(ApiVersionHeader, _apiVersion());

            return base.SendAsync(request, cancellationToken);
        }
    }
}
