using Android.Views;
using PriteTia.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace PriteTia.Droid.Services
{
    /// <summary>
    /// Colours the status bar of the running FormsActivity and reads its height and visibility.
    /// </summary>
    public class StatusBarService : IStatusBarService
    {
        private static Window Window => FormsActivity.Instance?.Window;

        /// <summary>
        /// darkStatusBarTint asks for dark icons, which suit a light bar colour.
        /// </summary>
        public void SetStatusBarColor(Color color, bool darkStatusBarTint)
        {
            var window = Window;
            if (window == null)
                return;

            window.SetStatusBarColor(color.ToAndroid());
            var flags = (SystemUiFlags)window.DecorView.SystemUiVisibility;
            flags = darkStatusBarTint ? flags | SystemUiFlags.LightStatusBar : flags & ~SystemUiFlags.LightStatusBar;
            window.DecorView.SystemUiVisibility = (StatusBarVisibility)flags;
        }

        /// <summary>
        /// The height in pixels of the system status_bar_height dimension, or 0 when it is absent.
        /// </summary>
        public int StatusBarHeight
        {
            get
            {
                var resources = Android.App.Application.Context.Resources;
                var resourceId = resources.GetIdentifier("status_bar_height", "dimen", "android");
                return resourceId > 0 ? resources.GetDimensionPixelSize(resourceId) : 0;
            }
        }

        public bool IsStatusBarHidden =>
            Window != null && ((SystemUiFlags)Window.DecorView.SystemUiVisibility).HasFlag(SystemUiFlags.Fullscreen);
    }
}
