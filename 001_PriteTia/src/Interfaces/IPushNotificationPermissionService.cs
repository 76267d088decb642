/*
 * Checks whether push notifications are permitted and opens the settings.
 */
namespace PriteTia.Interfaces
{
    public interface IPushNotificationPermissionService
    {
        bool CheckPushNotificationPermission();
        void NavigateToSettings();
    }
}
