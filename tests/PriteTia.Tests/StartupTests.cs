/*
 * Checks where the app lands at start-up: the introduction and a new device session on a first
 * run, home on later runs, the offline page, event and home deep links, and the weekly push-token
 * refresh. Phone.Start takes an optional link, a sameDevice phone whose stored state carries over,
 * and a device action that sets conditions before start. StartAtHome returns a phone that is
 * already past the introduction. Results are read from the page on top and from the session calls
 * the stub recorded.
 */
using System;
using System.Linq;
using Plugin.Settings;
using PriteTia.Helpers;
using PriteTia.ViewModels;
using PriteTia.Views;
using StandIns;
using Xunit;

namespace PriteTia.Tests
{
    /// <summary>A1 start-up routing, A2 the device session and A7 deep links.</summary>
    public class StartupTests
    {
        [Fact]
        public void FirstRunShowsTheIntroductionAndCreatesTheDeviceSession()
        {
            var phone = Phone.Start();

            Assert.IsType<OnBoardingPage>(phone.Page);
            // The session is created after the page appears, so the test polls for a 201 answer.
            phone.Until(() => Phone.Requests("POST", "/session").Any(r => r.Status == 201), "the session created");
        }

        [Fact]
        public void LaterRunGoesStraightToTheMainScreen()
        {
            var first = Phone.StartAtHome();

            var phone = Phone.Start(sameDevice: first);

            phone.Until(() => phone.Page is HomePage, "the home page");
        }

        private const string EventLink = "pritetia://EventDetails/?eventSummaryId=3001&eventOccurrenceId=4001";

        [Fact]
        public void OfflineStartSkipsTheIntroductionAndTheLink()
        {
            // The phone starts offline, with a link, on a device that has already finished the
            // introduction.
            var phone = Phone.Start(EventLink, Phone.StartAtHome(), () => DeviceState.IsOnline = false);

            phone.Until(() => phone.Page is AppOfflinePage, "the offline page");
            phone.Network(true);
            // Once the network is back, the app goes home rather than to the linked event.
            phone.Until(() => phone.Page is HomePage, "the home page");
        }

        [Fact]
        public void LinkOnTheFirstRunWaitsBehindTheIntroductionUntilTheNextRun()
        {
            var first = Phone.Start(EventLink);
            Assert.IsType<OnBoardingPage>(first.Page);
            // Skip, Continue and Done step through the introduction.
            first.Tap("Skip");
            first.Tap("Continue");
            first.Tap("Done");
            first.Until(() => first.Page is HomePage, "the home page");

            var phone = Phone.Start(sameDevice: first);

            // The link held back on the first run opens on the next start.
            phone.Until(() => phone.Page is EventDetailsPage, "the event");
            phone.See("Rusty's Markets");
        }

        [Theory]
        [InlineData("pritetia://EventDetails/?eventSummaryId=3001&eventOccurrenceId=4001", "Rusty's Markets")]
        [InlineData("pritetia://EventDetails/?eventId=3006&eventOccurrenceId=4051", "Cairns Festival")]
        public void LinkOnALaterRunOpensTheEvent(string link, string name)
        {
            var phone = Phone.Start(link, Phone.StartAtHome());

            phone.Until(() => phone.Page is EventDetailsPage, "the event");
            phone.See(name);
        }

        [Fact]
        public void HomeLinkOpensMyPlaceOnceAnAddressIsSet()
        {
            var phone = Phone.Start("pritetia://Home", MyPlaceTests.AtMyPlace());

            phone.Until(() => phone.Page is MyPlacePage, "My Place");
        }

        [Theory]
        [InlineData(10, true)]
        [InlineData(3, false)]
        public void StartUpRefreshesAPushTokenRegisteredOverAWeekAgo(int daysAgo, bool refreshed)
        {
            var first = Phone.StartAtHome();
            // The PATCH calls made so far are counted, so only calls from the restart are
            // compared.
            var patches = Phone.Requests("PATCH", "/session").Length;

            var phone = Phone.Start(sameDevice: first, device: () =>
                new HelperSettings(CrossSettings.Current).PushTokenRegistrationDate = DateTime.Now.AddDays(-daysAgo).ToString());

            phone.Until(() => phone.Page is HomePage, "the home page");
            // Settle lets a refresh finish before the calls are counted.
            phone.Settle();
            Assert.Equal(refreshed, Phone.Requests("PATCH", "/session").Length > patches);
        }
    }
}
