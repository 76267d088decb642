/*
 * Reports whether notifications are enabled for this app and opens the system page where the user
 * can change that. Both use the application context rather than an activity.
 */
using Android.Content;
using Android.Provider;
using AndroidX.Core.App;
using PriteTia.Interfaces;

namespace PriteTia.Droid.Services
{
    /// <summary>
    /// Reads whether the user allows this app's notifications and opens its notification settings.
    /// </summary>
    public class PushNotificationPermissionService : IPushNotificationPermissionService
    {
        public bool CheckPushNotificationPermission()
        {
            return NotificationManagerCompat.From(Android.App.Application.Context).AreNotificationsEnabled();
        }

        public void NavigateToSettings()
        {
            var context = Android.App.Application.Context;
            var intent = new Intent(Settings.ActionAppNotificationSettings);
            intent.PutExtra(Settings.ExtraAppPackage, context.PackageName);
            // Starting an activity from a context that is not an activity requires NewTask;
            // without it Android throws.
            intent.AddFlags(ActivityFlags.NewTask);
            context.StartActivity(intent);
        }
    }
}
