// Stand-in for MvvmCross's Android Forms bases: MvxFormsAndroidSetup<,> (the setup sequence lives in the MvvmCross
// stand-in's MvxFormsSetup<,>), MvxFormsAppCompatActivity<,,,> and IMvxAndroidCurrentTopActivity.
using Android.App;
using Android.Content;
using Android.OS;
using MvvmCross.Forms.Core;
using MvvmCross.Platforms.Android;
using MvvmCross.ViewModels;
using Xamarin.Forms.Platform.Android;

namespace MvvmCross.Platforms.Android
{
    public interface IMvxAndroidCurrentTopActivity
    {
        Activity Activity { get; }
    }

    internal sealed class MvxAndroidCurrentTopActivity : IMvxAndroidCurrentTopActivity
    {
        public Activity Activity { get; set; }
    }
}

namespace MvvmCross.Forms.Platforms.Android.Core
{
    public abstract class MvxFormsAndroidSetup<TApplication, TFormsApplication> : MvxFormsSetup<TApplication, TFormsApplication>
        where TApplication : class, IMvxApplication, new()
        where TFormsApplication : Xamarin.Forms.Application, new()
    {
        private readonly MvxAndroidCurrentTopActivity _topActivity = new MvxAndroidCurrentTopActivity();

        public Context ApplicationContext { get; private set; }

        internal void PlatformInitialize(Activity activity)
        {
            // The top activity is set once here and never follows later activities. MvvmCross
            // tracks it through the activity lifecycle.
            _topActivity.Activity = activity;
            ApplicationContext = activity.ApplicationContext;
        }

        protected override void InitializePlatform() => Mvx.IoCProvider.RegisterSingleton<IMvxAndroidCurrentTopActivity>(_topActivity);
    }
}

namespace MvvmCross.Forms.Platforms.Android.Views
{
    /// <summary>OnCreate runs the setup, loads the Forms application and queues the app start on the main loop.</summary>
    public abstract class MvxFormsAppCompatActivity<TSetup, TApplication, TFormsApplication, TViewModel> : FormsAppCompatActivity
        where TSetup : Core.MvxFormsAndroidSetup<TApplication, TFormsApplication>, new()
        where TApplication : class, IMvxApplication, new()
        where TFormsApplication : Xamarin.Forms.Application, new()
        where TViewModel : IMvxViewModel
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            var setup = new TSetup();
            setup.PlatformInitialize(this);
            setup.Initialize();
            LoadApplication(setup.FormsApplication);
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => setup.StartApp());
        }
    }
}
