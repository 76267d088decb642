// Stand-in for Plugin.PushNotification (Android): registration hands out the device's push token
// (StandIns.DeviceState.PushToken); a new token there raises OnTokenRefresh.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using StandIns;

namespace Plugin.PushNotification
{
    public class PushNotificationTokenEventArgs : EventArgs
    {
        public PushNotificationTokenEventArgs(string token) => Token = token;

        public string Token { get; }
    }

    public class PushNotificationDataEventArgs : EventArgs
    {
        public PushNotificationDataEventArgs(IDictionary<string, object> data) => Data = data;

        public IDictionary<string, object> Data { get; }
    }

    public class PushNotificationErrorEventArgs : EventArgs
    {
        public PushNotificationErrorEventArgs(string message) => Message = message;

        public string Message { get; }
    }

    public class NotificationResponse
    {
        public NotificationResponse(IDictionary<string, object> data) => Data = data;

        public IDictionary<string, object> Data { get; }
    }

    /// <summary>The app's handler of notifications arriving, opened, or failing.</summary>
    public interface IPushNotificationHandler
    {
        void OnReceived(IDictionary<string, object> parameters);
        void OnOpened(NotificationResponse response);
        void OnError(string error);
    }

    /// <summary>Shows an arriving notification in the device's notification shade (when the user allows notifications); a tap opens the app with its data.</summary>
    public class DefaultPushNotificationHandler : IPushNotificationHandler
    {
        public virtual void OnReceived(IDictionary<string, object> parameters)
        {
            if (DeviceState.NotificationsAllowed)
            {
                var text = parameters.TryGetValue("title", out var title) | parameters.TryGetValue("body", out var body)
                    ? $"{title} {body}".Trim()
                    : string.Join(" ", parameters.Select(p => p.Key + "=" + p.Value));
                // A tap on it starts the app's launcher activity with the notification's data as the intent's extras.
                var app = Application.Context.GetType().Assembly;
                DeviceState.Notify(text, () => AndroidOS.TapNotification(app, parameters));
            }
        }

        public virtual void OnOpened(NotificationResponse response)
        {
        }

        public virtual void OnError(string error) => System.Diagnostics.Trace.WriteLine("PushNotification error: " + error);
    }

    public interface IPushNotification
    {
        /// <summary>The device's token; empty until registered.</summary>
        string Token { get; }
        void RegisterForPushNotifications();
        event EventHandler<PushNotificationTokenEventArgs> OnTokenRefresh;
        event EventHandler<PushNotificationDataEventArgs> OnNotificationReceived;
        event EventHandler<PushNotificationErrorEventArgs> OnNotificationError;
    }

    public static class CrossPushNotification
    {
        public static IPushNotification Current => PushNotificationManager.Instance;
    }

    public class PushNotificationManager : IPushNotification
    {
        internal static readonly PushNotificationManager Instance = new PushNotificationManager();
        private bool _registered;

        private PushNotificationManager()
        {
            DeviceState.PushTokenChanged += (s, e) =>
            {
                if (_registered)
                {
                    OnTokenRefresh?.Invoke(this, new PushNotificationTokenEventArgs(DeviceState.PushToken));
                }
            };
            DeviceState.PushReceived += (s, data) =>
            {
                if (_registered)
                {
                    NotificationHandler?.OnReceived(data);
                    OnNotificationReceived?.Invoke(this, new PushNotificationDataEventArgs(data));
                }
            };
        }

        public static string DefaultNotificationChannelId { get; set; } = "PushNotificationChannel";
        public static string DefaultNotificationChannelName { get; set; } = "General";
        public static NotificationImportance DefaultNotificationChannelImportance { get; set; }
        public static int IconResource { get; set; }
        public static int LargeIconResource { get; set; }
        public static IPushNotificationHandler NotificationHandler { get; private set; }

        public string Token => _registered ? DeviceState.PushToken : string.Empty;

        public event EventHandler<PushNotificationTokenEventArgs> OnTokenRefresh;
        public event EventHandler<PushNotificationDataEventArgs> OnNotificationReceived;
        public event EventHandler<PushNotificationErrorEventArgs> OnNotificationError;

        /// <summary>
        /// resetToken and createDefaultNotificationChannel are ignored in this stub; the plugin's
        /// Initialize uses them to renew the token and to create the default channel on Android 8
        /// and later.
        /// </summary>
        public static void Initialize(Context context, IPushNotificationHandler pushNotificationHandler, bool resetToken, bool createDefaultNotificationChannel = true, bool autoRegistration = true)
        {
            NotificationHandler = pushNotificationHandler;
            if (autoRegistration)
            {
                Instance.RegisterForPushNotifications();
            }
        }

        /// <summary>
        /// Only sets the flag, at once; the plugin fetches a Firebase token in the background.
        /// </summary>
        public void RegisterForPushNotifications() => _registered = true;

        /// <summary>An activity started by a notification tap hands its intent here: the notification's data are its extras.</summary>
        public static void ProcessIntent(Activity activity, Intent intent)
        {
            var extras = intent?.Extras;
            if (extras == null || extras.IsEmpty)
            {
                return;
            }
            NotificationHandler?.OnOpened(new NotificationResponse(extras.KeySet().ToDictionary(k => k, k => extras.Get(k))));
        }
    }
}
