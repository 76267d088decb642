/*
 * Returns the push token that PushTokenService saves in shared settings, unchecked, so callers may
 * get an empty string or whatever was stored last.
 */
using PriteTia.Interfaces;

namespace PriteTia.Services
{
    public class PushNotificationService : IPushNotificationService
    {
        private readonly IHelperSettings _helperSettings;

        public PushNotificationService(IHelperSettings helperSettings)
        {
            _helperSettings = helperSettings;
        }

        public string GetPushToken()
        {
            return _helperSettings.PushTokenRegistration;
        }
    }
}
