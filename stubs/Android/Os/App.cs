// Stands in for Mono.Android's Android.App: the application, the activity and their manifest attributes.
using System;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public string DataScheme { get; set; }
        public string[] Categories { get; set; }
    }

    public enum NotificationImportance
    {
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4,
        Max = 5
    }

    /// <summary>The app's process-wide context; the OS creates it (with the handle constructor) and calls OnCreate first.</summary>
    public class Application : Context
    {
        public Application()
        {
        }

        /// <summary>
        /// This stub ignores both arguments; in Xamarin.Android this constructor wraps the existing
        /// Java object.
        /// </summary>
        public Application(IntPtr javaReference, JniHandleOwnership transfer)
        {
        }

        /// <summary>The application context of the running app.</summary>
        public static Context Context { get; internal set; }

        public virtual void OnCreate()
        {
        }
    }

    /// <summary>A screen of the app. The OS (StandIns.AndroidOS) drives its lifecycle.</summary>
    public class Activity : Context
    {
        private Window _window;

        public Window Window => _window ??= new Window(this);
        public Intent Intent { get; set; }
        public bool IsFinishing { get; private set; }
        internal int ThemeResId { get; private set; }
        internal LifecycleState State { get; set; }

        public override Context ApplicationContext => Application.Context ?? this;

        /// <summary>
        /// This stub only records the id and changes no styles. Android applies the theme to the
        /// activity's views.
        /// </summary>
        public virtual void SetTheme(int resId) => ThemeResId = resId;

        /// <summary>Closes this screen; the OS then pauses, stops and destroys it.</summary>
        public virtual void Finish()
        {
            IsFinishing = true;
            StandIns.AndroidOS.Finished(this);
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        public virtual void OnBackPressed() => Finish();

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        public virtual void OnConfigurationChanged(Configuration newConfig)
        {
        }

        internal enum LifecycleState
        {
            Initial,
            Created,
            Started,
            Resumed,
            Paused,
            Stopped,
            Destroyed
        }

        // The OS's calls into the lifecycle (it calls the protected callbacks, as Android does through JNI).
        internal void PerformCreate(Bundle bundle)
        {
            OnCreate(bundle);
            State = LifecycleState.Created;
        }

        internal void PerformStart()
        {
            OnStart();
            State = LifecycleState.Started;
        }

        internal void PerformResume()
        {
            OnResume();
            State = LifecycleState.Resumed;
        }

        internal void PerformPause()
        {
            OnPause();
            State = LifecycleState.Paused;
        }

        internal void PerformStop()
        {
            OnStop();
            State = LifecycleState.Stopped;
        }

        internal void PerformDestroy()
        {
            OnDestroy();
            State = LifecycleState.Destroyed;
        }

        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);
    }
}
