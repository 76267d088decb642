using System.Threading.Tasks;

namespace PriteTia.Interfaces
{
    /// <summary>
    /// Handles updates to the current registered push token
    /// </summary>
    public interface IPushTokenService
    {
        /// <summary>
        /// Stores the new push token in Settings and attempts to send a PATCH to the API to register the new token
        /// </summary>
        /// <param name="newPushToken">The new registered token to be stored</param>
        Task HandlePushTokenUpdate(string newPushToken);
    }
}
