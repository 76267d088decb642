/*
 * Obtains a push token, optionally registering for push notifications.
 */
using System.Threading.Tasks;

namespace PriteTia.Interfaces
{
    public interface ICustomFirebaseService
    {
        Task<string> GetToken(bool registerForPushNotifications);
    }
}
