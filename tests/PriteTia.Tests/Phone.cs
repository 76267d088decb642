// The test's phone: starts the app the way the AndroidHost does (the OS's MainApplication, FormsActivity, Setup,
// CoreApp, App, CustomAppStart) against the API stand-in on loopback, and acts on it through the device's screen.
using System;
using System.IO;
using System.Linq;
using AndroidHost;
using MvvmCross.Forms.Views;
using PriteTiaApi;
using StandIns;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PriteTia.Tests
{
    public sealed class Phone
    {
        private static readonly TimeSpan Patience = TimeSpan.FromSeconds(20);

        private Phone(string dataFolder) => DataFolder = dataFolder;

        public Screen Screen { get; } = new Screen();
        /// <summary>The device's data folder: a later run on the same phone keeps it.</summary>
        public string DataFolder { get; }

        /// <summary>Switches the phone on and starts the app: on a new device, or on the device of an earlier run.</summary>
        public static Phone Start(string deepLink = null, Phone sameDevice = null, Action device = null)
        {
            ApiServer.StartAsync().GetAwaiter().GetResult();
            MainLoop.Reset();
            AndroidOS.Reset();
            DeviceState.Reset();
            if (sameDevice == null)
            {
                ApiState.Reset();
            }
            var phone = new Phone(sameDevice?.DataFolder ?? Path.Combine(Path.GetTempPath(), "pritetia-tests", Guid.NewGuid().ToString("N")));
            DeviceState.DataFolder = phone.DataFolder;
            device?.Invoke();
            // Under a test runner ReactiveUI's main-thread scheduler runs inline (a Throttle sleeps the thread); on the phone it is the main loop.
            MainLoop.Post(() => ReactiveUI.RxApp.MainThreadScheduler = new System.Reactive.Concurrency.SynchronizationContextScheduler(System.Threading.SynchronizationContext.Current));
            MainLoop.Pump();
            AndroidOS.Start(typeof(PriteTia.Droid.MainApplication).Assembly, deepLink);
            phone.Until(() => phone.Screen.CurrentPage != null, "a page on the screen");
            phone.Settle();
            return phone;
        }

        /// <summary>A first run that goes through the introduction and the alert choice to the home screen.</summary>
        public static Phone StartAtHome()
        {
            var phone = Start();
            phone.Tap("Skip");
            phone.Tap("Continue");
            phone.Tap("Done");
            phone.Until(() => phone.Page is PriteTia.Views.HomePage, "the home page");
            return phone;
        }

        public Page Page => Screen.CurrentPage;

        public string Text => Screen.Describe();

        /// <summary>The view model of the page on the screen.</summary>
        public T ViewModel<T>() where T : class => (Page?.BindingContext as T) ?? throw new InvalidOperationException($"{typeof(T).Name} is not on screen: {Text}");

        /// <summary>Runs the main loop until the condition holds (fails the test after a while).</summary>
        public void Until(Func<bool> condition, string what)
        {
            if (!MainLoop.RunUntil(condition, Patience))
            {
                Assert.Fail($"waited for {what}; the screen shows:\n{Text}\ncrashes: {string.Join("\n", MainLoop.Crashes)}");
            }
        }

        /// <summary>Waits until the screen shows the text.</summary>
        public void See(string text) => Until(() => Text.Contains(text, StringComparison.OrdinalIgnoreCase), $"\"{text}\"");

        /// <summary>Lets the app finish what it is doing (network replies, timers, page changes).</summary>
        public void Settle()
        {
            var quietSince = DateTime.UtcNow;
            var last = Text;
            var deadline = DateTime.UtcNow + Patience;
            while (DateTime.UtcNow < deadline && DateTime.UtcNow - quietSince < TimeSpan.FromMilliseconds(700))
            {
                MainLoop.RunFor(TimeSpan.FromMilliseconds(100));
                var now = Text;
                if (now != last)
                {
                    last = now;
                    quietSince = DateTime.UtcNow;
                }
            }
            Assert.True(MainLoop.Crashes.Count == 0, string.Join("\n", MainLoop.Crashes));
        }

        /// <summary>Taps what the user sees (text or x:Name), once the screen has it, and lets the app react.</summary>
        public void Tap(string target)
        {
            Until(() => Screen.Send("tap " + target) == null, $"something to tap: {target}");
            Settle();
        }

        public void Type(string name, string text)
        {
            string answer = "";
            Until(() => (answer = Screen.Type(name, text)) == null, $"an input {name} ({answer})");
            Settle();
        }

        public void Back()
        {
            AndroidOS.Back();
            Settle();
        }

        public void Network(bool online)
        {
            DeviceState.IsOnline = online;
            Settle();
        }

        /// <summary>The requests the API stand-in received since the test began.</summary>
        public static RequestLogEntry[] Requests(string method = null, string path = null)
        {
            lock (ApiState.Sync)
            {
                return ApiState.RequestLog.Where(r => (method == null || r.Method == method) && (path == null || r.Path.StartsWith(path))).ToArray();
            }
        }
    }
}
