/*
 * Exercises the What's On page end to end and, in the last two tests, calls
 * PublicEventsPageViewModel directly for its date and grouping rules. Page tests start from
 * WhatsOn, move through the toolbar constants and check both the screen text and the exact month
 * queries the in-process server received. Map, website, share and call actions are checked through
 * DeviceState.Opened, which keeps them in order. The view model is taken from the live page, so a
 * direct GroupEventByDate call also sets its FeaturedEventModel.
 */
using System;
using System.Linq;
using PriteTia.Models;
using PriteTia.ViewModels;
using PriteTia.Views;
using PriteTiaApi;
using StandIns;
using Xunit;

namespace PriteTia.Tests
{
    /// <summary>B8 What's On by month, B9 event search, B10 event categories, B11 event details; the date and grouping rules.</summary>
    public class EventsTests
    {
        // The page's toolbar: categories, month picker, search. While a search is open only the search item is enabled (toolbar#1).
        private const string Categories = "toolbar#1", Calendar = "toolbar#2", Search = "toolbar#3";

        private static Phone WhatsOn()
        {
            var phone = Phone.StartAtHome();
            phone.Tap("What's On");
            // The featured heading shows only once the month's events have loaded.
            phone.See("Featured event");
            return phone;
        }

        /// <summary>
        /// First of the month, one month on, one day back: 14 March 2026 gives 1 April less a day,
        /// 31 March.
        /// </summary>
        private static DateTime MonthEnd(DateTime d) => new DateTime(d.Year, d.Month, 1).AddMonths(1).AddDays(-1);

        /// <summary>The month's query the server received: from its start (today in the current month) to its last day.</summary>
        private static void AskedFor(Phone phone, DateTime start, string categories = "&categoryId=51&categoryId=52&categoryId=53&categoryId=54&categoryId=55") =>
            phone.Until(() => Phone.Requests("GET", $"/event-summaries?startDate={start:yyyy-M-d}&endDate={MonthEnd(start):yyyy-M-d}{categories}").Any(r => r.Status == 200 || r.Status == 304),
                $"the events of {start:MMMM} asked for");

        /// <summary>
        /// Until repeats the key press until Screen.Execute returns null, so a search box still
        /// appearing does not fail the test.
        /// </summary>
        private static void Enter(Phone phone, string name) => phone.Until(() => phone.Screen.Execute("enter " + name) == null, "the search key");

        [Fact]
        public void MonthShowsTheServersEventsByDayAndTheArrowsAndPickerChangeIt()
        {
            var phone = WhatsOn();
            var today = DateTime.Today;
            // AskedFor looks for the exact query: dates as yyyy-M-d without zero padding (14 March
            // 2026 gives startDate=2026-3-14&endDate=2026-3-31) and by default all five category
            // ids; a 304 reply counts as well.
            AskedFor(phone, today);
            var vm = phone.ViewModel<PublicEventsPageViewModel>();
            Assert.Equal(4001, vm.FeaturedEventModel.EventOccurrence.Id);
            // The first day holds both occurrences, 4001 before 4011, in the screen order checked
            // next; (?s) lets the pattern span lines.
            Assert.Equal(new[] { 4001, 4011 }, vm.ResultEvents[0].Select(e => e.EventOccurrence.Id));
            Assert.Matches("(?s)Today.*Rusty's Markets.*Twilight Concert", phone.Text);
            // Not offered while the current month is shown.
            Assert.DoesNotContain("Previous month", phone.Text);

            // Later months are asked for from their first day, not from today.
            var next = new DateTime(today.Year, today.Month, 1).AddMonths(1);
            phone.Tap("Next month");
            AskedFor(phone, next);
            // The first day's heading, in the form Wednesday 1 April.
            phone.See(vm.ResultEvents[0].Date.ToString("dddd d MMMM"));
            Assert.All(vm.ResultEvents, d => Assert.Equal(next.Month, d.Date.Month));
            phone.Tap("Previous month");
            phone.See("Today");
            Assert.DoesNotContain("Previous month", phone.Text);

            // The picker takes a month name, then a year; two months on, Previous month is
            // offered.
            var picked = next.AddMonths(1);
            phone.Tap(Calendar);
            phone.Tap(picked.ToString("MMMM"));
            phone.Tap(picked.Year.ToString());
            AskedFor(phone, picked);
            phone.See("Previous month");
        }

        [Fact]
        public void SearchNeedsThreeLettersGroupsItsHitsSaysWhenNoneAndClosingShowsTheMonth()
        {
            var phone = WhatsOn();
            phone.Tap(Search);
            // Two letters: the search sends nothing.
            phone.Type("search#1", "ma");
            Enter(phone, "search#1");
            Assert.Empty(Phone.Requests("GET", "/event-summaries/search"));

            // Three letters are enough to search; with no hits the no-results text shows.
            phone.Type("search#1", "zzz");
            Enter(phone, "search#1");
            phone.See(Copy.PublicEventsNoResultsSearch);
            phone.Settle();

            phone.Type("search#1", "market");
            Enter(phone, "search#1");
            phone.See("Rusty's Markets");
            // Exactly one search request for market.
            Assert.Single(Phone.Requests("GET", "/event-summaries/search?search=market"));
            var days = phone.ViewModel<PublicEventsPageViewModel>().ResultEvents;
            // Every hit in every day group belongs to summary 3001; the screen text is printed on
            // failure.
            Assert.True(days.Count > 0 && days.All(d => d.All(e => e.EventSummary.Id == 3001)), phone.Text);

            // While searching, toolbar#1 is the search item: tapping it closes the search and the
            // month list comes back.
            phone.Tap("toolbar#1");
            phone.See("Twilight Concert");
            Assert.DoesNotContain("search#1", phone.Text);
            phone.Tap(Search); // opened again, with the search text already empty
            // The month list stays hidden while the search is open.
            Assert.DoesNotContain("Twilight Concert", phone.Text);
        }

        [Fact]
        public void CategoriesAllOffWarnAndEmptyTheListThenTheChosenOnesAreAskedFor()
        {
            var phone = WhatsOn();
            phone.Tap(Categories);
            // Every category starts on, so tapping all five turns them all off and brings up the
            // warning.
            foreach (var category in new[] { "Markets", "Arts & culture", "Sport & fitness", "Family & kids", "Council meetings" })
            {
                phone.Tap(category);
            }
            phone.See(Copy.NoEventCategorySelectedMessage);
            // "/event-summaries?" matches month queries only (search uses
            // /event-summaries/search); counted before going back.
            var asked = Phone.Requests("GET", "/event-summaries?").Length;
            phone.Back();
            phone.See(Copy.PublicEventsNoResultsText);
            // With no category on, no month query is sent and the page shows its no-results text.
            Assert.Equal(asked, Phone.Requests("GET", "/event-summaries?").Length);

            phone.Tap(Categories);
            phone.Tap("Markets");
            phone.Tap("Family & kids");
            // One category on is enough to clear the warning.
            Assert.DoesNotContain(Copy.NoEventCategorySelectedMessage, phone.Text);
            phone.Back();
            // Only the two chosen ids, 51 and 54, go with the query, and the list then holds only
            // their events.
            AskedFor(phone, DateTime.Today, "&categoryId=51&categoryId=54");
            phone.See("Rusty's Markets");
            Assert.DoesNotContain("Twilight Concert", phone.Text);
        }

        [Fact]
        public void DetailsFromTheListSetAReminderOnTheServerAndOpenMapWebsiteShareAndCall()
        {
            var phone = WhatsOn();
            phone.Tap("Twilight Concert");
            phone.Until(() => phone.Page is EventDetailsPage, "the event page");
            phone.See("Bring a picnic rug");
            phone.Tap("tap#1"); // the reminder switch
            // The subscription is keyed by the occurrence id, 4011, not the summary id 3002.
            phone.Until(() => Phone.Requests("POST", "/event-subscription/4011").Any(r => r.Status == 204), "the reminder set");
            phone.See("[switch#1] on");
            phone.Tap("tap#1"); // the reminder switch
            phone.Until(() => Phone.Requests("DELETE", "/event-subscription/4011").Any(r => r.Status == 204), "the reminder removed");
            phone.See("[switch#1] off");

            // Address, website and share (toolbar#1 on this page) each go outside the app.
            phone.Tap("38-40 Sheridan Street");
            phone.Tap("example.org");
            phone.Tap("toolbar#1");
            // Comparing the whole list also proves nothing else was opened; the maps search
            // carries the address with spaces as %20 and the suburb after a comma.
            Assert.Equal(new[]
            {
                "browser: https://www.google.com.au/maps/search/?api=1&query=38-40%20Sheridan%20Street,%20Cairns%20City",
                "browser: https://example.org/events/3002",
                "share: Twilight Concert – Munro Martin Parklands https://example.org/events/3002"
            }, DeviceState.Opened);

            phone.Back();
            phone.Tap("Featured event");
            phone.See("07 4040 2705");
            phone.Tap("07 4040 2705");
            // The call is recorded with the number and the event's name.
            Assert.Equal("call: 07 4040 2705 (Rusty's Markets)", DeviceState.Opened.Last());
        }

        [Fact]
        public void AReminderTheServerCannotTakeSwitchesBack()
        {
            var phone = WhatsOn();
            phone.Tap("Twilight Concert");
            phone.See("Bring a picnic rug");
            phone.Tap("tap#1"); // the reminder switch
            phone.See("[switch#1] on");
            var vm = phone.ViewModel<EventDetailsViewModel>();
            // Records each value the switch is told to show, from the next tap on.
            var shown = new System.Collections.Generic.List<bool>();
            vm.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(vm.ReminderNotificationsChecked))
                    shown.Add(vm.ReminderNotificationsChecked);
            };
            // With the server down, the unsubscribe request fails.
            ApiServer.StopAsync().GetAwaiter().GetResult();
            try
            {
                phone.Tap("tap#1");
                phone.See("[switch#1] on");
                Assert.Equal(new[] { false, true }, shown); // off at the tap, back on when refused
            }
            finally
            {
                // Restarted in finally so the server runs again even if an assert fails.
                ApiServer.StartAsync().GetAwaiter().GetResult();
            }
        }

        [Fact]
        public void AReminderSetFromANotificationWhileTheSearchIsOpenLeavesTheListWorking()
        {
            var phone = WhatsOn();
            phone.Tap(Search);
            // Opens occurrence 4011 over the events page while its search is open.
            DeviceState.ReceivePush(new System.Collections.Generic.Dictionary<string, object>
            {
                ["title"] = "Concert", ["body"] = "Tonight", ["url"] = "pritetia://EventDetails/?eventSummaryId=3002&eventOccurrenceId=4011"
            });
            phone.Tap("Concert Tonight");
            phone.See("Bring a picnic rug");
            phone.Tap("tap#1"); // the reminder switch
            phone.See("[switch#1] on");

            // Back must return to the events page; Settle lets pending work finish, and the test
            // passes if that raises no error.
            phone.Back();

            phone.Until(() => phone.Page is PublicEventsPage, "the events page");
            phone.Settle();
        }

        [Fact]
        public void AMissingEventIsToldThenHome()
        {
            // A link to an occurrence the server lacks, opened on a phone that has already reached
            // home.
            var phone = Phone.Start("pritetia://EventDetails/?eventSummaryId=3001&eventOccurrenceId=4999", Phone.StartAtHome());
            phone.See(Copy.TheEventDoesNotExistMessage);
            // After OK the app goes home rather than staying on an empty event page.
            phone.Tap("OK");
            phone.Until(() => phone.Page is HomePage, "the home page");
        }

        [Fact]
        public void ThePreviousMonthIsOfferedOnlyFromTheMonthAfterTodays()
        {
            var vm = WhatsOn().ViewModel<PublicEventsPageViewModel>();
            // (today, month shown, offered): the same month is not offered, nor one before
            // today's; the month after is, even across a year end. Passing today in keeps the test
            // off the clock.
            foreach (var (today, shown, offered) in new[]
            {
                ("2026-03-14", "2026-03-31", false), ("2026-03-14", "2026-02-01", false), ("2026-12-14", "2027-01-01", true)
            })
            {
                Assert.Equal(offered, vm.CanShowPreviousMonthEvents(DateTime.Parse(today), DateTime.Parse(shown)));
            }
        }

        [Fact]
        public void GroupEventByDateMakesOneSortedGroupPerDayInTheMonthAndFeaturesTheEarliestFeaturedOccurrence()
        {
            var phone = WhatsOn();
            // Grouping works within the month shown, so the test moves to the next month and
            // builds its dates from that month's first day.
            phone.Tap("Next month");
            var first = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(1);
            // Day 1 is that first day, the hour is added, and StartDate is written as sortable "s"
            // text, so day 10 hour 15 gives the 10th at 15:00:00.
            EventSummary Summary(int id, bool featured, params (int Id, int Day, int Hour)[] occurrences) => new EventSummary
            {
                Id = id, Featured = featured,
                Occurrences = occurrences.Select(o => new EventOccurrence { Id = o.Id, StartDate = first.AddDays(o.Day - 1).AddHours(o.Hour).ToString("s") }).ToList()
            };

            var vm = phone.ViewModel<PublicEventsPageViewModel>();
            var days = vm.GroupEventByDate(new Categories { WhatsOn = new() }, new()
            {
                Summary(1, false, (11, 10, 15), (12, 3, 9)),
                Summary(2, true, (21, 10, 8)),
                Summary(3, true, (31, 20, 7), (32, 40, 6)) // day 40 lies in the month after: left out
            });

            // Days come out ascending (3, 10, 20) whatever the input order; occurrence 32 on day
            // 40 falls in the following month and is dropped.
            Assert.Equal(new[] { 3, 10, 20 }, days.Select(d => d.Date.Day));
            // Within day 10, 21 at 08:00 comes before 11 at 15:00: sorted by start time.
            Assert.Equal(new[] { 21, 11 }, days[1].Select(e => e.EventOccurrence.Id));
            // Of the featured occurrences in the month, 21 on day 10 is earliest; 31 on day 20 is
            // later despite its 07:00 start.
            Assert.Equal(21, vm.FeaturedEventModel.EventOccurrence.Id);

            // No featured occurrence in the month, and the first featured event has none at all: nothing is featured.
            days = vm.GroupEventByDate(new Categories { WhatsOn = new() }, new() { Summary(4, true), Summary(1, false, (11, 10, 15)) });
            // Summary 4 is featured but has no occurrences; only summary 1's day 10 remains.
            Assert.Equal(new[] { 10 }, days.Select(d => d.Date.Day));
            Assert.Null(vm.FeaturedEventModel);
        }
    }
}
