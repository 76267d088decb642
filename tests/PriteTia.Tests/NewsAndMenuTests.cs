/*
 * Drives the app through a scripted phone to check four things: the council news list and article
 * sharing, the conditional-request cache for that list, a list answer without a Cache-Control
 * header, and double taps on home commands after a screen has closed, plus a side-menu web link.
 * Each test starts its own phone at home and waits on things it can observe. These are the page on
 * top, visible text, the calls the API stub recorded, and entries in DeviceState.Opened for links
 * handed to the share sheet or browser. One test changes the stub server's static CacheControl and
 * restores it afterwards.
 */
using System;
using System.Linq;
using PriteTia.ViewModels;
using PriteTia.Views;
using PriteTiaApi;
using StandIns;
using Xunit;

namespace PriteTia.Tests
{
    /// <summary>B15 council news and an article, B18 the side menu's web links; the ETag cache.</summary>
    public class NewsAndMenuTests
    {
        [Fact]
        public void NewsIsListedNewestFirstAndAnArticleCanBeShared()
        {
            var phone = Phone.StartAtHome();

            phone.Tap("Council news");
            // Waiting for the oldest headline to appear makes sure the list has loaded before the
            // view model's items are read.
            phone.See("Water restrictions move to Level 1");
            // The server sends the articles in its own order (Sheridan Street first); the list is by date, newest first.
            Assert.Equal(new[] { "New shade sails for the Esplanade playground", "Green waste drop-off free this weekend", "Council's draft budget open for comment",
                "Road resurfacing on Sheridan Street", "Library holiday program announced", "Water restrictions move to Level 1" },
                phone.ViewModel<NewsPageViewModel>().NewsItemViewModels.Select(n => n.FormattedHeadline));
            // Told by calendar day at any hour: today's, yesterday's and a three-day-old article.
            Assert.Equal(new[] { Copy.Today, Copy.Yesterday, $"3 {Copy.DaysAgo}" },
                phone.ViewModel<NewsPageViewModel>().NewsItemViewModels.Take(3).Select(n => n.FormattedDate));
            phone.Tap("Road resurfacing on Sheridan Street");
            Assert.IsType<NewsDetailPage>(phone.Page);
            phone.See("Expect lane closures at night for two weeks.");
            // "toolbar#1" picks the first toolbar item by position; the expected share text is the
            // headline followed by the article's link.
            phone.Tap("toolbar#1");

            // Until polls, because the share completes after Tap returns.
            phone.Until(() => DeviceState.Opened.Contains("share: Road resurfacing on Sheridan Street https://example.org/news/n4"), "the article shared");
        }

        [Fact]
        public void SecondNewsLoadSendsTheETagAndA304KeepsTheCachedList()
        {
            var phone = Phone.StartAtHome();
            phone.Tap("Council news");
            phone.See("Water restrictions move to Level 1");
            // Going back to home means the second tap loads the list again instead of reusing the
            // open page.
            phone.Back();

            phone.Tap("Council news");

            phone.See("Water restrictions move to Level 1");
            // Requests returns the stub's recorded calls in order, so index 0 is the first load
            // and index 1 the second.
            var loads = Phone.Requests("GET", "/news");
            Assert.Equal(new[] { 200, 304 }, loads.Select(r => r.Status));
            // The first load has no validator to send, while the second must carry one; the stub
            // answers it with 304, so the list seen at the second visit can only come from the
            // cache.
            Assert.True(string.IsNullOrEmpty(loads[0].IfNoneMatch));
            Assert.False(string.IsNullOrEmpty(loads[1].IfNoneMatch));
        }

        [Fact]
        public void ListsWithoutCacheControlAreShown()
        {
            // The static header value is saved so the finally block can put it back even when the
            // assertion fails, keeping later tests on the normal header.
            var cacheControl = ApiServer.CacheControl;
            ApiServer.CacheControl = null;
            try
            {
                var phone = Phone.StartAtHome();
                phone.Tap("Council news");

                phone.See("Water restrictions move to Level 1");
            }
            finally
            {
                ApiServer.CacheControl = cacheControl;
            }
        }

        [Fact]
        public void TwoQuickTapsOnHomeOpenOnePageAfterAnotherScreenHasClosed()
        {
            var phone = Phone.StartAtHome();
            phone.Tap("Council news");
            phone.See("Water restrictions move to Level 1");
            phone.Back();
            // Forcing a collection after the news screen closes checks that the home commands
            // still work once the closed page and its view model may have been finalized.
            GC.Collect();
            GC.WaitForPendingFinalizers();

            var home = phone.ViewModel<HomePageViewModel>();
            // Running both commands back to back, without waiting, stands for two quick taps; only
            // one of the two pages may end up on the stack.
            home.NewsCommand.Execute(null);
            home.WhatsOnCommand.Execute(null);

            phone.Until(() => phone.Page is NewsPage || phone.Page is PublicEventsPage, "a page opened");
            // Settle lets any second navigation finish before counting, so a late push would show
            // up as a second matching page.
            phone.Settle();
            Assert.Single(phone.Page.Navigation.NavigationStack, p => p is NewsPage || p is PublicEventsPage);
        }

        [Fact]
        public void MenuLinkOpensTheCouncilPageInTheBrowserAndClosesTheMenu()
        {
            var phone = Phone.StartAtHome();

            phone.Tap("MenuButton");
            // The menu shows the version and the stub label before any link is tapped.
            phone.See("Version 1.0.0");
            phone.See("Local stubs");
            phone.Tap("Beach Report");

            phone.Until(() => DeviceState.Opened.Contains("browser: https://www.council.example/_app/hamburger-menu/beach-reports"), "the beach report page");
            // After the link goes to the browser, the menu must close and leave home on top.
            phone.Until(() => phone.Page is HomePage, "the menu closed");
        }
    }
}
