// Stands in for Xamarin.Forms.Platform.Android's Forms.Init: it installs the headless Forms platform (Android,
// phone idiom, the device's screen metrics, timers and BeginInvokeOnMainThread on StandIns.MainLoop).
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using StandIns;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    public static class Forms
    {
        public static Context Context { get; private set; }
        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle) => Init(activity, bundle, null);

        public static void Init(Context activity, Bundle bundle, Assembly resourceAssembly)
        {
            Context = activity;
            if (IsInitialized)
            {
                return;
            }
            MainLoop.Thread = Thread.CurrentThread;
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo(activity.Resources.DisplayMetrics);
            // In this stub the idiom is always Phone, whatever the screen size. Xamarin.Forms on
            // Android picks Tablet when the smallest screen width is at least 600 dp.
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            // A page's DisplayAlert shows on the device's screen until one of its buttons is tapped.
            MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Forms), Page.AlertSignalName, async (page, alert) =>
                alert.SetResult(await DeviceState.Show(new DeviceDialog("alert", alert.Title, alert.Message, new[] { alert.Accept, alert.Cancel })).Answer == alert.Accept));
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    internal sealed class AndroidPlatformServices : IPlatformServices
    {
        private static readonly HttpClient Http = new HttpClient();

        public bool IsInvokeRequired => !MainLoop.IsMainThread;

        public string RuntimePlatform => Device.Android;

        /// <summary>Dark when the top activity is in night mode (its own, or the system's when it follows the system).</summary>
        public OSAppTheme RequestedTheme =>
            (AndroidOS.TopActivity as global::AndroidX.AppCompat.App.AppCompatActivity)?.Delegate.IsNight ?? DeviceState.SystemTheme == "Dark"
                ? OSAppTheme.Dark
                : OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => MainLoop.Post(action);

        public void StartTimer(TimeSpan interval, Func<bool> callback) => MainLoop.StartTimer(interval, callback);

        public Ticker CreateTicker() => new LoopTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 14,
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            NamedSize.Body => 16,
            NamedSize.Caption => 12,
            NamedSize.Header => 96,
            NamedSize.Title => 24,
            NamedSize.Subtitle => 16,
            _ => 14
        };

        /// <summary>
        /// In this stub every name gives Color.Default. Xamarin.Forms on Android maps its named
        /// platform colors to Android color resources.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Http.GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication() => new AppStorage();

        /// <summary>The device opens the link in its browser.</summary>
        public void OpenUriAction(Uri uri) => DeviceState.RecordOpened("browser: " + uri);

        public void QuitApplication() => AndroidOS.TopActivity?.Finish();

        /// <summary>A text view's size: about half an em per character, wrapped to the width given.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            var (text, fontSize) = view switch
            {
                Label label => (label.Text ?? label.FormattedText?.ToString(), label.FontSize),
                Button button => (button.Text, button.FontSize),
                Entry entry => (entry.Text ?? entry.Placeholder, entry.FontSize),
                Editor editor => (editor.Text ?? editor.Placeholder, editor.FontSize),
                SearchBar searchBar => (searchBar.Text ?? searchBar.Placeholder, searchBar.FontSize),
                _ => (null, 0d)
            };
            // In this stub, a view not listed above, or one whose text is null, gets a fixed 40 x
            // 40 size.
            if (text == null)
            {
                return new SizeRequest(new Size(40, 40));
            }
            var size = fontSize > 0 ? fontSize : 14;
            // This stub estimates the size from the text, whereas Xamarin.Forms measures the
            // native view. For example, "Hello" at font size 14 is 5 x 14 x 0.5 = 35 wide. With a
            // width constraint of 20 it wraps to ceil(35 / 20) = 2 lines, giving 20 x 36.4 (2 x 14
            // x 1.3).
            var width = Math.Max(1, text.Length) * size * 0.5;
            var lines = double.IsInfinity(widthConstraint) || width <= widthConstraint ? 1 : Math.Ceiling(width / widthConstraint);
            return new SizeRequest(new Size(Math.Min(width, widthConstraint), lines * size * 1.3));
        }

        /// <summary>Forms' animation clock: ticks every 16 ms on the main loop while enabled.</summary>
        private sealed class LoopTicker : Ticker
        {
            private int _generation;
            private bool _enabled;

            protected override void EnableTimer()
            {
                if (_enabled)
                {
                    return;
                }
                _enabled = true;
                var generation = ++_generation;
                MainLoop.StartTimer(TimeSpan.FromMilliseconds(16), () =>
                {
                    if (generation != _generation || !_enabled)
                    {
                        return false;
                    }
                    SendSignals(-1);
                    return _enabled && generation == _generation;
                });
            }

            protected override void DisableTimer() => _enabled = false;
        }

        /// <summary>The app's private storage: a folder under StandIns.DeviceState.DataFolder.</summary>
        private sealed class AppStorage : IIsolatedStorageFile
        {
            private static string PathOf(string path) => Path.Combine(DeviceState.DataFolder, "isolated", path);

            public Task CreateDirectoryAsync(string path)
            {
                Directory.CreateDirectory(PathOf(path));
                return Task.CompletedTask;
            }

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(PathOf(path)));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(PathOf(path)));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(PathOf(path))));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(PathOf(path)));
                return Task.FromResult<Stream>(new FileStream(PathOf(path), mode, access, share));
            }
        }
    }

    internal sealed class AndroidDeviceInfo : DeviceInfo
    {
        private readonly global::Android.Util.DisplayMetrics _metrics;

        public AndroidDeviceInfo(global::Android.Util.DisplayMetrics metrics)
        {
            _metrics = metrics;
            // In this stub the orientation stays Portrait. Xamarin.Forms on Android updates it
            // when the screen rotates.
            CurrentOrientation = DeviceOrientation.Portrait;
        }

        public override Size PixelScreenSize => new Size(_metrics.WidthPixels, _metrics.HeightPixels);
        public override Size ScaledScreenSize => new Size(_metrics.WidthPixels / _metrics.Density, _metrics.HeightPixels / _metrics.Density);
        public override double ScalingFactor => _metrics.Density;
    }

    /// <summary>The platform's default styles (Device.Styles keys).</summary>
    internal sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var resources = new ResourceDictionary();
            foreach (var (key, size) in new[]
            {
                (Device.Styles.TitleStyleKey, NamedSize.Title), (Device.Styles.SubtitleStyleKey, NamedSize.Subtitle),
                (Device.Styles.BodyStyleKey, NamedSize.Body), (Device.Styles.CaptionStyleKey, NamedSize.Caption),
                (Device.Styles.ListItemTextStyleKey, NamedSize.Medium), (Device.Styles.ListItemDetailTextStyleKey, NamedSize.Small)
            })
            {
                var style = new Style(typeof(Label));
                style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(size, typeof(Label)) });
                resources[key] = style;
            }
            return resources;
        }
    }
}
