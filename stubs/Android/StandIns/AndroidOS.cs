// Stands in for the Android OS's part in running an app: it reads the app's manifest attributes, creates the
// Application and the launcher activity, drives their lifecycle and delivers intents, the back key and
// configuration changes, always on the main-thread loop (StandIns.MainLoop).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Runtime;

namespace StandIns
{
    public static class AndroidOS
    {
        private static readonly List<Activity> Activities = new List<Activity>();

        /// <summary>The running app's Application, once started.</summary>
        public static Application Application { get; private set; }

        /// <summary>The activity on top of the screen; null before the start or after the app closed.</summary>
        public static Activity TopActivity => Activities.LastOrDefault();

        /// <summary>True once the user left the app (its last activity finished).</summary>
        public static bool AppClosed { get; private set; }

        /// <summary>Another app's screen the app opened (the device's settings...), over the app until Back; null when the app is on top.</summary>
        public static string OtherApp { get; private set; }

        /// <summary>
        /// Queues the app's start on the main loop: creates the app's [Application] class (handle constructor) and calls
        /// OnCreate, then the [Activity(MainLauncher = true)] class with an Intent (ACTION_VIEW of deepLink when given,
        /// else ACTION_MAIN) and calls OnCreate(null), OnStart and OnResume. Run the loop to let it happen.
        /// </summary>
        public static void Start(Assembly app, string deepLink = null)
        {
            MainLoop.Post(() =>
            {
                AppClosed = false;
                if (Application == null)
                {
                    var type = app.GetTypes().Single(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
                    Application = (Application)Activator.CreateInstance(type, IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
                    Application.Context = Application;
                    Application.OnCreate();
                }
                Launch(LauncherActivity(app), LinkIntent(deepLink));
            });
        }

        /// <summary>Queues the opening of a link (pritetia://...) as the OS would: to the running single-task activity's OnNewIntent, else a new launch.</summary>
        public static void OpenLink(Assembly app, string link) => Deliver(app, LinkIntent(link));

        /// <summary>Queues the user's tap on a notification shown by the app: its data reach the launcher activity as the intent's extras.</summary>
        public static void TapNotification(Assembly app, IDictionary<string, object> data) =>
            Deliver(app, data.Aggregate(new Intent(Intent.ActionMain), (intent, pair) => intent.PutExtra(pair.Key, pair.Value?.ToString())));

        // An intent for the launcher activity: to the running single-task activity's OnNewIntent, else a new launch.
        private static void Deliver(Assembly app, Intent intent)
        {
            MainLoop.Post(() =>
            {
                ReturnToApp();
                var type = LauncherActivity(app);
                var running = Activities.LastOrDefault(a => a.GetType() == type);
                if (running != null && type.GetCustomAttribute<ActivityAttribute>().LaunchMode == LaunchMode.SingleTask)
                {
                    running.PerformNewIntent(intent);
                }
                else
                {
                    Launch(type, intent);
                }
            });
        }

        /// <summary>Queues the user's switch of the system's light/dark setting ("Light" or "Dark"): the running activities get the configuration change.</summary>
        public static void SetSystemTheme(string theme) => MainLoop.Post(() =>
        {
            DeviceState.SystemTheme = theme;
            Activities.OfType<AndroidX.AppCompat.App.AppCompatActivity>().ToList().ForEach(ConfigurationChanged);
        });

        /// <summary>
        /// Queues a press of the device's back key: another app over the app closes and the app's activity comes back;
        /// else an open dialog with buttons takes it and is cancelled (answered with its last button, the cancel or only
        /// one); else the top activity's OnBackPressed.
        /// </summary>
        public static void Back() => MainLoop.Post(() =>
        {
            if (ReturnToApp())
            {
                return;
            }
            var dialog = DeviceState.Dialogs.LastOrDefault(d => d.Buttons.Count > 0);
            if (dialog != null)
            {
                dialog.Respond(dialog.Buttons[dialog.Buttons.Count - 1]);
                return;
            }
            TopActivity?.OnBackPressed();
        });

        /// <summary>
        /// The user's touch on a link in a web view's content: the web view asks the client the app set
        /// (ShouldOverrideUrlLoading) and loads the link itself unless the client took it.
        /// </summary>
        public static void TapLink(global::Android.Webkit.WebView view, string url)
        {
            if (view.Client?.ShouldOverrideUrlLoading(view, new LinkRequest(global::Android.Net.Uri.Parse(url))) != true)
            {
                view.LoadUrl(url);
            }
        }

        /// <summary>Destroys the app's activities and forgets the app (between tests; call on the main thread).</summary>
        public static void Reset()
        {
            foreach (var activity in Activities.ToList())
            {
                activity.PerformDestroy();
            }
            Activities.Clear();
            Application = null;
            Application.Context = null;
            AppClosed = false;
            OtherApp = null;
        }

        private static Type LauncherActivity(Assembly app) =>
            app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);

        private static Intent LinkIntent(string link) =>
            string.IsNullOrEmpty(link) ? new Intent(Intent.ActionMain) : new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(link));

        private static void Launch(Type type, Intent intent)
        {
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            Activities.Add(activity);
            activity.PerformCreate(null);
            activity.PerformStart();
            activity.PerformResume();
        }

        // Activity.Finish: the activity leaves the screen on the loop's next turn.
        internal static void Finished(Activity activity)
        {
            MainLoop.Post(() =>
            {
                if (!Activities.Remove(activity))
                {
                    return;
                }
                activity.PerformPause();
                activity.PerformStop();
                activity.PerformDestroy();
                AppClosed = Activities.Count == 0;
            });
        }

        // Context.StartActivity with an intent for another app (settings, browser...): the device opens it, and it takes
        // the screen: the app's activity is paused and stopped until the user comes back.
        internal static void StartActivity(Intent intent)
        {
            var action = intent.Action ?? "";
            var opened = action.StartsWith("android.settings.") ? "settings: " + action.Substring(17) : "activity: " + intent;
            DeviceState.RecordOpened(opened);
            MainLoop.Post(() =>
            {
                if (OtherApp == null)
                {
                    TopActivity?.PerformPause();
                    TopActivity?.PerformStop();
                }
                OtherApp = opened;
            });
        }

        // Closes another app that is over the app: the app's activity starts and resumes again. False when none was.
        private static bool ReturnToApp()
        {
            if (OtherApp == null)
            {
                return false;
            }
            OtherApp = null;
            TopActivity?.PerformStart();
            TopActivity?.PerformResume();
            return true;
        }

        private sealed class LinkRequest : global::Android.Webkit.IWebResourceRequest
        {
            public LinkRequest(global::Android.Net.Uri url) => Url = url;

            public global::Android.Net.Uri Url { get; }
        }

        // The activity declares UiMode in ConfigurationChanges, so a night mode change reaches OnConfigurationChanged.
        internal static void ConfigurationChanged(AndroidX.AppCompat.App.AppCompatActivity activity)
        {
            MainLoop.Post(() => activity.OnConfigurationChanged(new Configuration
            {
                UiMode = activity.Delegate.IsNight ? UiMode.NightYes : UiMode.NightNo
            }));
        }
    }
}
