/*
 * Sets up the Android side of an MvvmCross Forms app. It builds Serilog logging from a bundled
 * appsettings.json, reads the device's system HTTP proxy, registers platform services in the IoC
 * container, and creates the Xamarin.Forms application lazily. CreateLogProvider loads the
 * settings and registers IAppSettings. InitializeFirstChance stores the proxy host and port in two
 * fields and then registers IWebProxy from them before running the base initialization.
 * FormsApplication initializes Forms on first access and keeps one cached application as
 * Application.Current.
 */
using System;
using System.Linq;
using System.Net;
using System.Reflection;

using Android.App;
using Android.Content;
using Android.Util;
using Android.Net;
using Android.OS;

using Plugin.Settings;
using Plugin.Settings.Abstractions;

using Serilog;
using Serilog.Events;
using Microsoft.Extensions.DependencyModel;
using Microsoft.Extensions.Configuration;
using MvvmCross;
using MvvmCross.Forms.Platforms.Android.Core;
using MvvmCross.Forms.Presenters;
using MvvmCross.IoC;
using MvvmCross.Logging;
using MvvmCross.Platforms.Android;
using MvvmCross.ViewModels;
using Xamarin.Forms;
using Xamarin.Essentials;

using PriteTia.Interfaces;
using PriteTia.Services;
using PriteTia.Config;
using PriteTia.Helpers;
using PriteTia.Droid.Services;
using Microsoft.Extensions.FileProviders;
using PriteTia.Droid.Services.PushNotifications;

namespace PriteTia.Droid
{
    public class Setup : MvxFormsAndroidSetup<CoreApp, App>
    {
        public override MvxLogProviderType GetDefaultLogProviderType() => MvxLogProviderType.Serilog;
        /// <summary>
        /// Set only in InitializeFirstChance, and only when a system proxy is found; otherwise both
        /// stay null.
        /// </summary>
        private string _defaultProxyHost;
        private int? _defaultProxyPort;

        /// <summary>
        /// Serves API levels below M, where ConnectivityManager.DefaultProxy is unavailable. It
        /// finds the active network by comparing the ToString text of the active NetworkInfo with
        /// that of each network, and returns the HTTP proxy from the first match's link properties.
        /// It returns null when there is no active network or no network matches.
        /// </summary>
        private Android.Net.ProxyInfo GetActiveDefaultProxyLollipop(ConnectivityManager connectivityManager)
        {
            var activeNetwork = connectivityManager.ActiveNetworkInfo?.ToString();
            if (activeNetwork == null)
                return null;
            var networks = connectivityManager.GetAllNetworks();
            foreach (var network in networks)
            {
                var networkInfo = connectivityManager.GetNetworkInfo(network);
                var networkStr = networkInfo?.ToString();
                if (activeNetwork == networkStr)
                {
                    return connectivityManager.GetLinkProperties(network)?.HttpProxy;
                }
            }
            return null;
        }

        protected override IMvxFormsPagePresenter CreateFormsPagePresenter(IMvxFormsViewPresenter viewPresenter)
        {
            var formsPagePresenter = new MvxFormsPagePresenter(viewPresenter);
            // The presenter is registered as a singleton so that later resolutions get the same
            // instance this method returns.
            Mvx.IoCProvider.RegisterSingleton<IMvxFormsPagePresenter>(formsPagePresenter);
            return formsPagePresenter;
        }

        protected override IMvxLogProvider CreateLogProvider()
        {
            // The file is not optional, so Build throws if the resource provider cannot find
            // appsettings.json; reload on change is off.
            var configuration = new ConfigurationBuilder()
                .AddJsonFile(new ResourceFileProvider(), "appsettings.json", false, false).Build();

            var appSettings = configuration.Get<AppSettings>();
            var appVersion = new AppVersion();

            // The lazy factory hands back the instance already bound above instead of reading the
            // configuration again.
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IAppSettings>(() => appSettings);
            Serilog.Log.Logger = new LoggerConfiguration()
                .ReadFrom.Configuration(configuration)
                .WriteTo.AndroidLog()
                .WriteTo.Seq(appSettings.SeqUrl, apiKey: appSettings.SeqApiKey)
                .Enrich.WithProperty("Platform", $"{DeviceInfo.Platform} {DeviceInfo.VersionString}")
                .Enrich.WithProperty("Device Type", DeviceInfo.Idiom)
                .Enrich.WithProperty("Model", DeviceInfo.Model)
                .Enrich.WithProperty("App Version", $"{appVersion.GetVersion()}.{appVersion.GetBuild()}")
                .CreateLogger();

            // Sends Serilog's own internal errors, such as sink failures, to standard error.
            Serilog.Debugging.SelfLog.Enable(Console.Error);

            // The base provider is the Serilog one chosen by GetDefaultLogProviderType, so
            // Log.Logger is assigned before this call.
            return base.CreateLogProvider();
        }

        protected override void InitializeFirstChance()
        {
            var connectivityManager = (ConnectivityManager)ApplicationContext.GetSystemService(Context.ConnectivityService);
            // API 23 (M) and later read DefaultProxy directly; older versions search the networks
            // with the helper.
            var defaultProxy = Build.VERSION.SdkInt >= BuildVersionCodes.M ? connectivityManager.DefaultProxy : GetActiveDefaultProxyLollipop(connectivityManager);
            if (defaultProxy != null)
            {
                _defaultProxyHost = defaultProxy.Host;
                _defaultProxyPort = defaultProxy.Port;
            }

            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IStatusBarService, StatusBarService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ISoundService, SoundService>();

            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IMonthPickerService, MonthPicker>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IAppVersion, AppVersion>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IEntryFocusHandler, EntryFocusHandler>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IImageConverterService, ImageConverterService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IPushNotificationPermissionService, PushNotificationPermissionService>();

            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ISettings>(() => CrossSettings.Current);
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IHelperSettings, HelperSettings>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IThemeService, ThemeService>();

            // With a host and port, each resolution builds a new WebProxy for that address.
            // Otherwise WebProxy's parameterless constructor is used, which sets no address.
            if (_defaultProxyHost != null && _defaultProxyPort != null)
                Mvx.IoCProvider.RegisterType<IWebProxy>(() => new WebProxy(_defaultProxyHost, _defaultProxyPort.Value));
            else
                Mvx.IoCProvider.RegisterType<IWebProxy, WebProxy>();

            // Runs after the registrations so the base setup can resolve them.
            base.InitializeFirstChance();
        }

        private Xamarin.Forms.Application _formsApplication;

        public override Xamarin.Forms.Application FormsApplication
        {
            get
            {
                if (!Forms.IsInitialized)
                {
                    // Forms needs a context: the current top activity if one exists, otherwise the
                    // application context.
                    var current = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>()?.Activity ?? ApplicationContext;
                    Forms.Init(current, null, GetViewAssemblies()?.FirstOrDefault() ?? current.GetType().Assembly);
                }

                if (_formsApplication == null)
                    _formsApplication = CreateFormsApplication();

                // On every access the cached instance is restored as the current application if
                // something else has replaced it.
                if (Xamarin.Forms.Application.Current != _formsApplication)
                    Xamarin.Forms.Application.Current = _formsApplication;

                return _formsApplication;
            }
        }
    }

    /// <summary>
    /// Reads the version and build from Xamarin.Essentials VersionTracking. It is used directly for
    /// log enrichment and registered in the container as IAppVersion.
    /// </summary>
    class AppVersion : IAppVersion
    {
        public string GetVersion()
        {
            return VersionTracking.CurrentVersion;
        }

        public string GetBuild()
        {
            return VersionTracking.CurrentBuild;
        }
    }
}
