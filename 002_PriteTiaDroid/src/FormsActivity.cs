/*
 * Hosts the Xamarin.Forms app inside one Android activity started through MvvmCross, and sets up
 * the platform plugins while the activity is being created. A deep-link URI in the launch intent
 * is saved to app settings under "NavigationURL". Push intents go to the push plugin both at
 * creation and when a new intent reaches the running activity. Process-wide unhandled and
 * unobserved exceptions are logged as fatal through the MvvmCross logger. Light or dark mode is
 * applied again from the saved preference on every configuration change, and from the Theme
 * carried by a "ModeChanged" message.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Plugin.CurrentActivity;
using Plugin.Media;
using FFImageLoading.Forms.Platform;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.GoogleMaps.Android;
using Xamarin.Essentials;
using MvvmCross;
using MvvmCross.Forms.Platforms.Android.Views;
using MvvmCross.Logging;
using PriteTia.Models;
using Plugin.Messaging;
using Plugin.Settings;
using Plugin.PushNotification;
using Serilog;
using Acr.UserDialogs;
using MvvmCross.Platforms.Android;
using PriteTia.Interfaces;

namespace PriteTia.Droid
{
    /// <summary>
    /// SingleTask keeps a single instance, so a link or notification opened while the app is
    /// running arrives through OnNewIntent instead of creating a second activity. Listing UiMode
    /// means a system dark-mode switch calls OnConfigurationChanged rather than recreating the
    /// activity.
    /// </summary>
    [Activity(Label = "My Town"
        , Icon = "@drawable/icon"
        , Theme = "@style/MyTheme.Splash"
        , MainLauncher = true
        , LaunchMode = LaunchMode.SingleTask
        , ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode)]
    [IntentFilter(new[] {Intent.ActionView}
        , DataScheme = "pritetia"
        , Categories = new[] {Intent.CategoryDefault, Intent.CategoryBrowsable})]
    public class FormsActivity : MvxFormsAppCompatActivity<Setup, CoreApp, App, ViewModels.DummyViewModel>
    {
        // Assigned in the constructor, so it points at the most recently constructed instance.
        public static FormsActivity Instance { get; private set; }

        public override void OnBackPressed()
        {
            // Back navigation goes through only while the device reports internet access;
            // otherwise the press is ignored.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet) {
                base.OnBackPressed();
            }
        }

        public FormsActivity()
        {
            Instance = this;
        }

        protected override void OnCreate(Bundle bundle)
        {
            Window.RequestFeature(WindowFeatures.ActionBar);
            // Switches from the splash theme declared on the activity to the main theme before
            // base.OnCreate builds the UI.
            SetTheme(Resource.Style.MyTheme_Main);
            // The tab bar and toolbar layouts are static settings, assigned before base.OnCreate
            // so they are in place when it runs.
            FormsAppCompatActivity.TabLayoutResource = Resource.Layout.Tabbar;
            FormsAppCompatActivity.ToolbarResource = Resource.Layout.Toolbar;
            base.OnCreate(bundle);
            // Data is set when the launch came through a URI such as pritetia:…; its full string
            // replaces any earlier NavigationURL value.
            if (Intent.Data != null)
            {
                Mvx.IoCProvider.Resolve<IHelperSettings>().AppSettings.AddOrUpdateValue("NavigationURL", Intent.DataString);
            }

            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
            AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironmentOnUnhandledExceptionRaiser;
            TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;

            // The CurrentActivity plugin is given the top activity as tracked by MvvmCross.
            CrossCurrentActivity.Current.Activity = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity;
            global::Plugin.Messaging.CrossMessaging.Current.Settings().Email.UseStrictMode = true;

            CachedImageRenderer.Init(true);
            // A factory is passed rather than an activity, so each dialog resolves whichever
            // activity is on top at that moment.
            UserDialogs.Init(() => { return Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity; });
            CrossMedia.Current.Initialize();

            var platformConfig = new PlatformConfig
            {
                BitmapDescriptorFactory = new Factories.CachingNativeBitmapDescriptorFactory()
            };

            // Map marker bitmaps are produced through a caching descriptor factory.
            global::Xamarin.FormsGoogleMaps.Init(this, bundle, platformConfig);
            Xamarin.Essentials.Platform.Init(this, bundle);
            // Handles the case where the activity was started by tapping a notification.
            PushNotificationManager.ProcessIntent(this, Intent);

            MessagingCenter.Subscribe<object, Theme>(this, "ModeChanged", OnThemeChanged);
        }

        private static void TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            Mvx.IoCProvider.Resolve<IMvxLog>().FatalException("TaskSchedulerOnUnobservedTaskException", e.Exception);
        }

        private static void AndroidEnvironmentOnUnhandledExceptionRaiser(object sender, RaiseThrowableEventArgs e)
        {
            Mvx.IoCProvider.Resolve<IMvxLog>().FatalException("AndroidEnvironmentOnUnhandledExceptionRaiser", e.Exception);
        }

        private static void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed object, so a thrown value that is not an Exception is
            // logged without exception details.
            if (e.ExceptionObject is Exception exception)
            {
                Mvx.IoCProvider.Resolve<IMvxLog>().FatalException("CurrentDomainOnUnhandledException", exception);
            }
            else
            {
                Mvx.IoCProvider.Resolve<IMvxLog>().Fatal("CurrentDomainOnUnhandledException");
            }
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            // Because of SingleTask, notification taps that happen while the app is running arrive
            // here instead of OnCreate.
            PushNotificationManager.ProcessIntent(this, intent);
        }
        
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // The result is forwarded to Essentials and then to the Permissions plugin, so either
            // one can complete its pending request.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            global::Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        public override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);

            // Applies the stored preference again, since the mode may have been reset by the
            // configuration change.
            SetAppTheme(Mvx.IoCProvider.Resolve<IHelperSettings>().AppThemePreference);
        }

        private void SetAppTheme(Theme theme)
        {
            // With Automatic on the activity follows the system, or its light/dark switches would
            // never reach RequestedThemeChanged. Otherwise any value other than Light selects dark mode.
            if (Mvx.IoCProvider.Resolve<IHelperSettings>().AutoTheme)
            {
                Delegate.SetLocalNightMode(AndroidX.AppCompat.App.AppCompatDelegate.ModeNightFollowSystem);
                return;
            }

            if (theme == Models.Theme.Light)
            {
                Delegate.SetLocalNightMode(AndroidX.AppCompat.App.AppCompatDelegate.ModeNightNo);
                return;
            }

            Delegate.SetLocalNightMode(AndroidX.AppCompat.App.AppCompatDelegate.ModeNightYes);
        }

        private void OnThemeChanged(object sender, Theme theme)
        {
            SetAppTheme(theme);
        }
    }
}
