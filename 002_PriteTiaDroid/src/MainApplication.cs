/*
 * Configures the push notification plugin once, when the Android process starts and before any
 * activity exists. On Android 8.0 and later it first sets a default channel id and name from
 * string resources, with high importance. It then initializes the plugin with a custom handler and
 * icons. Errors and received payloads are logged through Serilog, and refreshed tokens are passed
 * to IPushTokenService.
 */
using System;
using Android.App;
using Android.Runtime;
using Plugin.PushNotification;
using MvvmCross;
using PriteTia.Interfaces;
using PriteTia.Models;
using Newtonsoft.Json;
using Serilog;

namespace PriteTia.Droid
{
    [Application]
    public class MainApplication : Application
    {
        public MainApplication(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();

            // Android 8.0 requires a notification channel
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O)
            {
                // The channel defaults are set before Initialize so they are available when the
                // plugin sets itself up.
                PushNotificationManager.DefaultNotificationChannelId  = GetString(Resource.String.default_notification_channel_id);
                PushNotificationManager.DefaultNotificationChannelName = GetString(Resource.String.default_notification_channel_name);
                PushNotificationManager.DefaultNotificationChannelImportance = NotificationImportance.High;
            }

            PushNotificationManager.Initialize(this, new Services.PushNotifications.CustomPushHandler(), false, true, true);
            PushNotificationManager.IconResource = Resource.Drawable.small_icon;
            PushNotificationManager.LargeIconResource = Resource.Drawable.large_icon;

            CrossPushNotification.Current.OnNotificationError += (source, args) =>
            {
                Log.Error($"MainApplication.OnCreate.OnNotificationError: {args.Message}");
            };

            CrossPushNotification.Current.OnNotificationReceived += (source, args) =>
            {
                // The payload is serialized to JSON so the whole data dictionary appears in one
                // debug line.
                Log.Debug($"MainApplication.OnCreate.OnNotificationReceived: {JsonConvert.SerializeObject(args.Data)}");
            };

            CrossPushNotification.Current.OnTokenRefresh += async (source, args) =>
            {
                Log.Debug("MainApplication.OnCreate.OnTokenRefresh");
                // The token service is resolved from the MvvmCross container each time the event
                // fires, not when the handler is attached.
                await Mvx.IoCProvider.Resolve<IPushTokenService>().HandlePushTokenUpdate(args.Token);
            };
        }
    }
}
