/*
 * Drives the app through a simulated Phone and checks what reaches the in-process API server, read
 * back through ApiState and Phone.Requests. HomeWithTwoAlerts picks two alerts on the first-run
 * path, and OpenAlerts reaches the same page later from the menu. The first test pins down how the
 * two differ: Done sends the choice once, while later switches each call the server. Server state
 * is read through MyPlaceTests.Session, which expects exactly one device session per test, and
 * device-side state such as notification permission and opened links goes through DeviceState.
 */
using System;
using System.Linq;
using MvvmCross;
using PriteTia.Interfaces;
using PriteTia.Views;
using PriteTiaApi;
using StandIns;
using Xunit;

namespace PriteTia.Tests
{
    /// <summary>B6 choose alerts, B7 alert history, and the session check they rest on.</summary>
    public class AlertsTests
    {
        /// <summary>
        /// Re-read from the server session on every access, so the Until polls below see changes as
        /// they land; it is compared as an ordered sequence, so topic order counts.
        /// </summary>
        private static string[] ServerTopics => MyPlaceTests.Session.NotificationTopics.ToArray();

        /// <summary>A first run that turns on Council alerts and Water restriction changes and ends at home.</summary>
        private static Phone HomeWithTwoAlerts()
        {
            var phone = Phone.Start();
            phone.Tap("Skip");
            phone.Tap("Continue");
            // Going by the topics asserted later, this pair leaves adhoc and
            // waterRestrictionChanges on, with waterRestrictionChanges listed first on the server.
            phone.Tap("switch#1");
            phone.Tap("switch#3");
            phone.Tap("Done");
            phone.Until(() => phone.Page is HomePage, "the home page");
            return phone;
        }

        private static void OpenAlerts(Phone phone)
        {
            phone.Tap("MenuButton");
            phone.Tap(Copy.NotificationSettings);
            phone.Until(() => phone.Page is NotificationsSettingsPage, "the alerts page");
        }

        [Fact]
        public void AlertChoiceIsSentWithDoneThenEachToggleReachesTheServer()
        {
            var phone = HomeWithTwoAlerts();
            // No subscription request of any kind was made during the first run: the choice
            // travelled inside the session PUT instead.
            Assert.Empty(Phone.Requests(null, "/notification-subscription"));
            Assert.Contains(Phone.Requests("PUT", "/session"), r => r.Status == 200);
            Assert.Equal(new[] { "waterRestrictionChanges", "adhoc" }, ServerTopics);

            OpenAlerts(phone);
            // Opened from the menu the page has no Done button, so each switch takes effect by
            // itself.
            Assert.DoesNotContain("Done", phone.Text);
            // switch#2 turns councilJobs on and switch#1 turns adhoc off, giving one POST and one
            // DELETE, both answered 204.
            phone.Tap("switch#2");
            phone.Tap("switch#1");

            // Toggles are sent in the background, hence the poll; the newly added topic ends up
            // after the existing one.
            phone.Until(() => ServerTopics.SequenceEqual(new[] { "waterRestrictionChanges", "councilJobs" }), "the server's topics");
            Assert.Contains(Phone.Requests("POST", "/notification-subscription/councilJobs"), r => r.Status == 204);
            Assert.Contains(Phone.Requests("DELETE", "/notification-subscription/adhoc"), r => r.Status == 204);
        }

        [Fact]
        public void BinNightIsOfferedOnceAnAddressThatHasItIsFirstSetUp()
        {
            var phone = MyPlaceTests.AtMyPlace();

            phone.Tap(Copy.NotificationSettings);
            phone.Until(() => phone.Page is NotificationsSettingsPage, "the alerts page");
            // With an address that has bin collection, the page offers bin-night reminders as its
            // first switch.
            phone.See(Copy.BinNightReminders);
            phone.Tap("switch#1");

            phone.Until(() => ServerTopics.Contains("binNight"), "the bin-night topic on the server");
            Assert.Contains(Phone.Requests("POST", "/notification-subscription/binNight"), r => r.Status == 204);
        }

        [Fact]
        public void NotificationsSwitchedOffOnThePhoneAreAllowedInItsSettingsAndTheRowsComeBackOnReturn()
        {
            var phone = Phone.StartAtHome();
            // Permission is withdrawn after start-up, so the alerts page opens with its rows
            // covered.
            DeviceState.NotificationsAllowed = false;

            OpenAlerts(phone);
            phone.Tap("tap#1"); // the grey overlay over the rows
            // DeviceState records the app's notification settings as opened instead of showing
            // them.
            phone.Tap("Change Settings");
            Assert.Contains("settings: APP_NOTIFICATION_SETTINGS", DeviceState.Opened);
            // Granting permission before Back stands for the user allowing notifications there; on
            // return the page must notice and drop the overlay.
            DeviceState.NotificationsAllowed = true;
            phone.Back();

            phone.Until(() => !phone.Text.Contains("(tap#1)"), "the rows without the overlay");
            phone.Tap("switch#1");
            phone.Until(() => ServerTopics.Contains("adhoc"), "the alert on the server");
        }

        [Fact]
        public void AlertHistoryIsNewestFirstAndOpensInAppOrOutside()
        {
            var phone = Phone.StartAtHome();
            // ApiState is shared with the server's request threads, so additions go under its Sync
            // lock.
            lock (ApiState.Sync)
            {
                // Dated five minutes ago, so it is the newest entry and must lead the history.
                ApiState.Notifications.Add(new Notification { MessageTitle = "Boil water notice", MessageBody = "Edge Hill.", MessageUrl = "pritetia://Home", SentDateTime = DateTime.Now.AddMinutes(-5) });
            }

            OpenAlerts(phone);
            phone.See("Notification history");
            var titles = new[] { "Boil water notice", "Rusty's Markets today", "Water restrictions now Level 1", "Storm clean-up complete" };
            // Each title's position in the screen text; all must be found (not -1) and rise in
            // order, i.e. newest first, with the screen text printed on failure.
            var at = titles.Select(t => phone.Text.IndexOf(t, StringComparison.Ordinal)).ToArray();
            Assert.True(at.All(i => i >= 0) && at.SequenceEqual(at.OrderBy(i => i)), phone.Text);

            phone.Tap("Storm clean-up complete"); // no link: nothing opens
            Assert.IsType<NotificationsSettingsPage>(phone.Page);
            // An outside link goes to the browser and the page stays, so Opened holds just that
            // one URL.
            phone.Tap("Road closure: Sheridan Street");
            Assert.Equal(new[] { "browser: https://example.org/road-closures" }, DeviceState.Opened);
            phone.Tap("Rusty's Markets today");
            phone.Until(() => phone.Page is EventDetailsPage, "the event page");
            phone.See("Rusty's Markets");
        }

        /// <summary>
        /// A null change must send no PUT; every other case makes the server session differ from
        /// the device in one field, which the check must notice and rewrite.
        /// </summary>
        [Theory]
        [InlineData(null, false)]
        [InlineData("push token", true)]
        [InlineData("address", true)]
        [InlineData("topic order", true)]
        [InlineData("no push token", true)]
        public void SessionCheckRewritesTheServerSessionOnlyWhenItDiffers(string change, bool puts)
        {
            var phone = HomeWithTwoAlerts();
            var session = MyPlaceTests.Session;
            lock (ApiState.Sync)
            {
                switch (change)
                {
                    case "push token": session.PushToken = "old-token"; break;
                    case "address": session.AddressId = 1001; break;
                    // Reversed in place: the same topics in another order still count as a
                    // difference.
                    case "topic order": session.NotificationTopics.Reverse(); break;
                    case "no push token": session.PushToken = null; break;
                }
            }
            // Counted now, so the PUT sent at first-run Done is left out.
            var before = Phone.Requests("PUT", "/session").Length;

            // Called straight on the app's service from the MvvmCross container, not through the
            // UI; the poll keeps the app running while the task finishes.
            var check = Mvx.IoCProvider.Resolve<IApiService>().CheckSessionDetails();
            phone.Until(() => check.IsCompleted, "the session check");

            Assert.Equal(puts, Phone.Requests("PUT", "/session").Length > before);
            // Whether or not a PUT was due, the server ends with the device's token, no address
            // (0, as this run set none) and the topics in their original order.
            Assert.Equal(DeviceState.PushToken, session.PushToken);
            Assert.Equal(0, session.AddressId);
            Assert.Equal(new[] { "waterRestrictionChanges", "adhoc" }, ServerTopics);
        }
    }
}
