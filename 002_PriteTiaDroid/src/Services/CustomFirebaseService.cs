using System.Threading.Tasks;
using Plugin.PushNotification;
using PriteTia.Interfaces;
using Xamarin.Forms;

[assembly: Dependency(typeof(PriteTia.Droid.Services.CustomFirebaseService))]

namespace PriteTia.Droid.Services
{
    /// <summary>
    /// Gives the device's Firebase token from the push plugin, registering for push first when asked.
    /// </summary>
    public class CustomFirebaseService : ICustomFirebaseService
    {
        public Task<string> GetToken(bool registerForPushNotifications)
        {
            if (registerForPushNotifications)
                CrossPushNotification.Current.RegisterForPushNotifications();

            return Task.FromResult(CrossPushNotification.Current.Token);
        }
    }
}
