using System.Collections.Generic;
using System.Linq;
using PriteTia.Themes;
using PriteTia.Views;
using PriteTiaApi;
using StandIns;
using Xamarin.Forms;
using Xunit;

namespace PriteTia.Tests
{
    /// <summary>A3 offline, A4/B19 theme, A5 error page, A8 push notifications.</summary>
    public class AppTests
    {
        /// <summary>
        /// Single throws unless exactly one dictionary is merged, so a theme change must replace
        /// the dictionary, not add a second.
        /// </summary>
        private static bool Dark => Application.Current.Resources.MergedDictionaries.Single() is DarkTheme;

        /// <summary>
        /// 2 is AppCompatDelegate's MODE_NIGHT_YES.
        /// </summary>
        private static bool AndroidNight => ((AndroidX.AppCompat.App.AppCompatActivity)AndroidOS.TopActivity).Delegate.LocalNightMode == 2;

        private static Phone AtSettings(Phone phone = null)
        {
            // A caller may pass a later run of the same phone, as the theme test does.
            phone ??= Phone.StartAtHome();
            phone.Tap("MenuButton");
            phone.Tap("Settings");
            phone.Until(() => phone.Page is SettingsPage, "the settings page");
            return phone;
        }

        [Fact]
        public void OfflinePageStaysUntilTheNetworkComesBack()
        {
            var phone = Phone.StartAtHome();

            phone.Network(false);
            phone.Until(() => phone.Page is AppOfflinePage, "the offline page");
            phone.See("No internet connection");
            // Neither Retry nor Back gets past the page while the network is down.
            phone.Tap("Retry connection");
            phone.Back();
            Assert.IsType<AppOfflinePage>(phone.Page);

            phone.Network(true);
            phone.Until(() => phone.Page is HomePage, "the home page again");
        }

        [Fact]
        public void ChosenThemeAppliesAtOnceAndOnTheNextRun()
        {
            var phone = AtSettings();
            Assert.False(Dark);

            // tap#2 picks dark; an explicit pick turns the automatic switch off.
            phone.Tap("tap#2");
            phone.Until(() => Dark && AndroidNight, "the dark theme");
            Assert.Contains("[switch swAuto] off", phone.Text);

            // A second run on the same device keeps its stored settings, so the dark choice must
            // be restored at start.
            var later = Phone.Start(sameDevice: phone);
            later.Until(() => later.Page is HomePage, "the home page");
            Assert.True(Dark && AndroidNight);
            AtSettings(later).Tap("tap#1");
            later.Until(() => !Dark && !AndroidNight, "the light theme");
        }

        [Fact]
        public void SystemThemeIsFollowedOnlyWhenAutomatic()
        {
            var phone = AtSettings();
            AndroidOS.SetSystemTheme("Dark");
            // Settle lets pending work run first, so the false below means the system change was
            // ignored, not merely not yet applied.
            phone.Settle();
            Assert.False(Dark);

            phone.Tap("swAuto");
            phone.Until(() => Dark, "the system's dark theme");
            AndroidOS.SetSystemTheme("Light");
            phone.Until(() => !Dark, "the system's light theme");

            // Automatic off again: later system changes must not move the app.
            phone.Tap("swAuto");
            AndroidOS.SetSystemTheme("Dark");
            phone.Settle();
            Assert.False(Dark);
        }

        [Fact]
        public void FailedSessionShowsTheErrorPageUntilRetryWorks()
        {
            // The device hook stops the server before any session exists, so creating one fails
            // after the intro.
            var phone = Phone.Start(device: () => ApiServer.StopAsync().Wait());
            phone.Tap("Skip");
            phone.Tap("Continue");
            phone.Until(() => phone.Page is ErrorPage, "the error page");
            phone.See("Retry");

            ApiServer.StartAsync().Wait();
            phone.Tap("Retry");

            phone.Until(() => phone.Page is HomePage, "the home page");
            // 201 shows the retried POST created the session.
            Assert.Contains(Phone.Requests("POST", "/session"), r => r.Status == 201);
        }

        [Fact]
        public void NewPushTokenReachesTheServerAndATappedNotificationOpensItsLink()
        {
            var phone = Phone.StartAtHome();

            DeviceState.PushToken = "device-push-token-2";
            // Locked because the server's request threads change Sessions.
            phone.Until(() => { lock (ApiState.Sync) return ApiState.Sessions.Values.Single().PushToken == "device-push-token-2"; }, "the new token on the server");
            Assert.Contains(Phone.Requests("PATCH", "/session"), r => r.Status == 200);

            var push = new Dictionary<string, object> { ["title"] = "Markets", ["body"] = "Today", ["url"] = "pritetia://EventDetails/?eventSummaryId=3001&eventOccurrenceId=4001" };
            // The push arrives as a system notification, recorded in Opened as its title and body;
            // tapping that text opens its pritetia link inside the app.
            DeviceState.ReceivePush(push);
            Assert.Contains("notification: Markets Today", DeviceState.Opened);
            phone.Tap("Markets Today");
            phone.Until(() => phone.Page is EventDetailsPage, "the event");
            phone.See("Rusty's Markets");
        }
    }
}
