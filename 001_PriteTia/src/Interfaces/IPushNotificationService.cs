/*
 * Supplies the current push token as a string.
 */
namespace PriteTia.Interfaces
{
    public interface IPushNotificationService
    {
        string GetPushToken();
    }
}
