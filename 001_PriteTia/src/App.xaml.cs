/*
 * Application root for the Xamarin.Forms app on MvvmCross. The constructor builds the XAML, pulls
 * settings and the theme service from the IoC container, starts theme initialization without
 * waiting for it, and subscribes to OS theme changes. OnStart starts App Center analytics and
 * crash reporting with per-platform secrets. OnResume broadcasts a resume message so other parts
 * can react without holding a reference to App.
 */
using PriteTia.Interfaces;
using PriteTia.Messages;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PriteTia.Models;

// Every XAML file is compiled at build time, so a broken layout fails the build, not the screen.
[assembly: XamlCompilation(XamlCompilationOptions.Compile)]

namespace PriteTia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {

        public static int NavigationBarHeight { get; set; }

        public Color DefaultBackgroundColor { get; set; }

        private readonly IAppSettings _appSettings;
        private readonly IThemeService _themeService;
        public App()
        {
            InitializeComponent();

            // Both services must already be registered in the IoC container before App is
            // constructed.
            _appSettings = Mvx.IoCProvider.Resolve<IAppSettings>();
            _themeService = Mvx.IoCProvider.Resolve<IThemeService>();

            InitializeEssentialServices(_themeService);

            RequestedThemeChanged += App_RequestedThemeChanged;
        }

        protected override void OnStart()
        {
            AppCenter.Start($"android={_appSettings.AndroidAppCenterSecret};" +
                   $"ios={_appSettings.IosAppCenterSecret}",
                   typeof(Analytics), typeof(Crashes));

            base.OnStart();
        }

        protected override void OnResume()
        {
            base.OnResume();

            Mvx.IoCProvider.Resolve<IMvxMessenger>()
                        .Publish(new ApplicationResumedMessage(this));
        }

        /// <summary>
        /// Because this is async void, the constructor returns before theme initialization
        /// finishes.
        /// </summary>
        private async void InitializeEssentialServices(IThemeService themeService)
        {
            await themeService.Initialize().ConfigureAwait(false);
        }

        private void App_RequestedThemeChanged(object sender, AppThemeChangedEventArgs e)
        {
            // Any value other than Dark, including Unspecified, maps to Light.
            var theme = e.RequestedTheme == OSAppTheme.Dark ? Theme.Dark : Theme.Light;
            // OS theme changes apply only in auto mode, so a theme the user picked by hand is
            // kept.
            if (_themeService.AutoTheme)
            {
                _themeService.SetAppTheme(theme, true);
            }
        }
    }
}
