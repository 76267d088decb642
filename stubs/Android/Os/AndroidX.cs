// Stands in for AndroidX (AppCompat activity and its night mode, ViewCompat, CardView, NotificationManagerCompat)
// and for the Android.Gms.Maps types the app names (GoogleMap, BitmapDescriptor, BitmapDescriptorFactory).
using Android.Content;
using Android.Views;
using StandIns;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : global::Android.App.Activity
    {
        private AppCompatDelegate _delegate;

        public AppCompatDelegate Delegate => _delegate ??= new AppCompatDelegate(this);
    }

    /// <summary>The activity's night mode; a change of it changes the activity's configuration (its UiMode).</summary>
    public class AppCompatDelegate
    {
        public const int ModeNightFollowSystem = -1;
        public const int ModeNightNo = 1;
        public const int ModeNightYes = 2;

        private readonly AppCompatActivity _activity;

        internal AppCompatDelegate(AppCompatActivity activity)
        {
            _activity = activity;
        }

        public int LocalNightMode { get; private set; } = ModeNightFollowSystem;

        internal bool IsNight => LocalNightMode == ModeNightYes || (LocalNightMode != ModeNightNo && DeviceState.SystemTheme == "Dark");

        public void SetLocalNightMode(int mode)
        {
            var wasNight = IsNight;
            LocalNightMode = mode;
            // A change is always delivered as a configuration change to OnConfigurationChanged,
            // unlike AppCompat, which recreates the activity unless it declares UiMode among its
            // ConfigurationChanges.
            if (IsNight != wasNight)
            {
                AndroidOS.ConfigurationChanged(_activity);
            }
        }
    }
}

namespace AndroidX.Core.View
{
    public static class ViewCompat
    {
        public static void SetElevation(global::Android.Views.View view, float elevation) => view.Elevation = elevation;
    }
}

namespace AndroidX.Core.App
{
    public class NotificationManagerCompat
    {
        private NotificationManagerCompat()
        {
        }

        /// <summary>
        /// The context is ignored, and AreNotificationsEnabled reads StandIns.DeviceState instead
        /// of the system's notification setting for the app.
        /// </summary>
        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();

        /// <summary>Whether the user allows this app's notifications (StandIns.DeviceState.NotificationsAllowed).</summary>
        public bool AreNotificationsEnabled() => DeviceState.NotificationsAllowed;
    }
}

namespace AndroidX.CardView.Widget
{
    public class CardView : global::Android.Widget.FrameLayout
    {
        public CardView(Context context) : base(context)
        {
        }
    }
}

namespace Android.Gms.Maps
{
    /// <summary>The native map; nothing is drawn.</summary>
    public class GoogleMap
    {
    }
}

namespace Android.Gms.Maps.Model
{
    /// <summary>A marker image, described by where it comes from.</summary>
    public sealed class BitmapDescriptor
    {
        internal BitmapDescriptor(string source)
        {
            Source = source;
        }

        internal string Source { get; }

        public override string ToString() => Source;
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor DefaultMarker() => new BitmapDescriptor("default");
        public static BitmapDescriptor DefaultMarker(float hue) => new BitmapDescriptor("default:" + hue);
        public static BitmapDescriptor FromAsset(string assetName) => new BitmapDescriptor("asset:" + assetName);
        public static BitmapDescriptor FromPath(string absolutePath) => new BitmapDescriptor("path:" + absolutePath);
        public static BitmapDescriptor FromResource(int resourceId) => new BitmapDescriptor("resource:" + resourceId);
    }
}
