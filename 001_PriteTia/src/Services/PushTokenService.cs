/*
 * Saves a new push token and its registration time to settings, then sends the token to the API if
 * a device key exists and the token changed. A null or blank token is stored as an empty string.
 */
using System;
using System.Threading.Tasks;
using PriteTia.Interfaces;

namespace PriteTia.Services
{
    public class PushTokenService : IPushTokenService
    {
        private readonly IHelperSettings _helperSettings;
        private readonly IApiService _apiService;

        public PushTokenService(IHelperSettings helperSettings, IApiService apiService)
        {
            _helperSettings = helperSettings;
            _apiService = apiService;
        }

        public async Task HandlePushTokenUpdate(string newPushToken)
        {
            newPushToken = string.IsNullOrWhiteSpace(newPushToken) ? string.Empty : newPushToken;

            var originalToken = _helperSettings.PushTokenRegistration;
            _helperSettings.PushTokenRegistration = newPushToken;
            // DateTime.Now.ToString() uses local time in the current culture's format, so the
            // stored text differs between device locales.
            _helperSettings.PushTokenRegistrationDate = DateTime.Now.ToString();

            // Settings are written before the call, so if the patch fails, a retry with the same
            // token no longer counts as a change and is not sent. A stored null followed by a
            // blank token compares null with "" and does send the empty string.
            if (!string.IsNullOrWhiteSpace(_helperSettings.DeviceKey) && !string.Equals(originalToken, newPushToken))
            {
                await _apiService.PatchSessionUpdatePushToken(newPushToken);
            }
        }
    }
}
