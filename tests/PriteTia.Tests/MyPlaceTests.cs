/*
 * Walks the first run, address set-up, My Place, bin pages and home tiles on the simulated phone,
 * checking screen text, page types and the requests the in-process server received. AtMyPlace is
 * the shared path into My Place and Session gives the one server session the device creates;
 * AlertsTests uses both. The chosen address reaches the server as the session's AddressId, and
 * lookups are counted through Phone.Requests to see when the search really asks.
 */
using System;
using System.Linq;
using PriteTia.ViewModels;
using PriteTia.Views;
using PriteTiaApi;
using StandIns;
using Xamarin.Forms;
using Xunit;

namespace PriteTia.Tests
{
    /// <summary>B1 introduction, B2 home address, B3 My Place, B4 remove address, B5 bin detail, B20 home hub.</summary>
    public class MyPlaceTests
    {
        /// <summary>The device's session on the server (one device per test).</summary>
        internal static DeviceSession Session
        {
            get
            {
                // Under the server's lock, as request threads change Sessions; Single throws
                // unless exactly one session exists.
                lock (ApiState.Sync)
                {
                    return ApiState.Sessions.Values.Single();
                }
            }
        }

        /// <summary>A first run that sets up 12 Smith Street, taps the given alert switches, and opens My Place from home.</summary>
        internal static Phone AtMyPlace(params string[] alerts)
        {
            var phone = Phone.Start();
            phone.Tap("Skip");
            phone.Tap("Set up My Place");
            phone.Type("search#1", "Smith Street");
            phone.Tap("12 Smith Street, Edge Hill 4870");
            phone.Tap("Next");
            // The given switches are tapped on the alert choice that follows Next, before Done.
            foreach (var alert in alerts)
            {
                phone.Tap(alert);
            }
            phone.Tap("Done");
            phone.Until(() => phone.Page is HomePage, "the home page");
            phone.Tap("My Place");
            phone.Until(() => phone.Page is MyPlacePage, "My Place");
            // Waits until the bin details have loaded.
            phone.See("next collection");
            return phone;
        }

        [Fact]
        public void IntroductionPagesStepForwardBackAndSkipToTheEnd()
        {
            var phone = Phone.Start();
            phone.See("What's on");

            phone.Tap("Next");
            phone.See("Your place");
            // Executed directly because a swipe is not a tap; Settle lets the page change before
            // the check.
            phone.ViewModel<OnBoardingViewModel>().PreviousCommand.Execute(null); // a swipe back
            phone.Settle();
            phone.See("What's on");
            phone.Tap("Skip");

            phone.See("Set up My Place");
            // The last intro page has no Skip.
            Assert.DoesNotContain("Skip", phone.Text);
            phone.Tap("Continue");
            phone.Until(() => phone.Page is NotificationsSettingsPage, "the alert choice");
            // In the first run the alert page has Done and no history; from the menu it is the
            // reverse.
            Assert.Contains("Done", phone.Text);
            Assert.DoesNotContain("Notification history", phone.Text);
        }

        [Fact]
        public void SettingUpTheAddressSearchesPicksAndGoesOnToAlerts()
        {
            var phone = Phone.Start();
            phone.Tap("Skip");
            phone.Tap("Set up My Place");
            phone.Tap("Next");
            // Next without an address only shows this alert.
            phone.See("Please select an address first.");
            phone.Tap("OK");

            phone.Type("search#1", "Sm");
            // Two letters send no lookup.
            Assert.Empty(Phone.Requests("GET", "/address-lookup"));
            phone.Type("search#1", "Zzyzx");
            phone.See(Copy.EnterHomeAddress_NoSearchResults_Message);
            phone.Type("search#1", "Smith Street");
            phone.See("45 Smith Street, Edge Hill 4870");
            phone.Tap("12 Smith Street, Edge Hill 4870");
            // The picked address puts a single pin on the map.
            Assert.Contains("[map] 1 pins", phone.Text);
            phone.Tap("Next");

            phone.Until(() => phone.Page is NotificationsSettingsPage, "the alert choice");
            phone.See("Notifications for 12 Smith Street, Edge Hill 4870");
            // Two lookups, for Zzyzx and Smith Street; Sm sent none.
            Assert.Equal(2, Phone.Requests("GET", "/address-lookup").Length);
        }

        [Fact]
        public void ChangingTheAddressFromMyPlaceMovesTheServerSession()
        {
            var phone = AtMyPlace();

            phone.Tap(Copy.MyPlaceChangeAddress);
            phone.See("12 Smith Street, Edge Hill 4870");
            phone.Type("search#1", "Cheviot");
            phone.Tap("7 Cheviot Close, Smithfield 4878");
            phone.Tap("Next");
            // The existing session is patched; 1003 is the server's id for the chosen address.
            Assert.Contains(Phone.Requests("PATCH", "/session"), r => r.Status == 200);
            Assert.Equal(1003, Session.AddressId);
            // From My Place, Done leads back to My Place rather than home.
            phone.Tap("Done");

            phone.Until(() => phone.Page is MyPlacePage, "My Place");
            phone.See("7 Cheviot Close, Smithfield");
            // The new address brings its own collection day.
            phone.See("Every Monday");
        }

        [Fact]
        public void MyPlaceShowsBinsWaterRestrictionsAndTheAlertCount()
        {
            var phone = AtMyPlace("switch#1", "switch#3");

            phone.See("12 Smith Street, Edge Hill");
            phone.See("Every Tuesday – next collection");
            phone.See("Every second Tuesday – next collection");
            phone.See("LEVEL 1 – CONSERVE WATER");
            phone.See("COPPERLODE DAM");
            // The alert count 2 and Active stand on consecutive lines of the screen text, joined
            // by Environment.NewLine.
            phone.See("» 2" + Environment.NewLine + "» Active");

            phone.Tap("Water restrictions explained");
            Assert.Contains("browser: https://example.org/water-restrictions", DeviceState.Opened);
        }

        [Fact]
        public void RemovingTheAddressClearsItOnTheServerAndAtHome()
        {
            var phone = AtMyPlace("switch#1");

            phone.Tap(Copy.MyPlaceRemoveAddress);

            phone.Until(() => phone.Page is HomePage, "the home page");
            phone.See("Set up My Place");
            Assert.Contains(Phone.Requests("PATCH", "/session"), r => r.Status == 200);
            // The address is cleared to 0, the value of a session with no address.
            Assert.Equal(0, Session.AddressId);
            phone.Tap("Set up My Place");
            // Home offers set-up again, which opens the address search.
            phone.Until(() => phone.Page is EnterHomeAddressPage, "the address search");
        }

        [Fact]
        public void BinPagesSayWhatGoesInEachBinAndOpenLinksOutside()
        {
            var phone = AtMyPlace();

            phone.Tap(Copy.BinGreen);
            // Both bins use BinDetailPage, so the wait tells them apart by title.
            phone.Until(() => phone.Page is BinDetailPage && phone.Page.Title == Copy.BinGreen, "the general waste bin page");
            phone.See(Copy.BinItem2);
            phone.Tap(Copy.WhatGoesInBin);
            Assert.Contains("browser: " + Copy.RedBinUrl, DeviceState.Opened);
            phone.Back();

            phone.Tap(Copy.BinYellow);
            phone.Until(() => phone.Page is BinDetailPage && phone.Page.Title == Copy.BinYellow, "the recycling bin page");
            phone.See(Copy.BinItem16);
            // Each bin page lists only its own items.
            Assert.DoesNotContain(Copy.BinItem2, phone.Text);
        }

        [Fact]
        public void HomeTilesOpenTheirPages()
        {
            var phone = Phone.StartAtHome();
            // Each tile with the page type it must open; the type's name labels the wait.
            var tiles = new (string Text, Type Page)[]
            {
                ("Set up My Place", typeof(EnterHomeAddressPage)),
                (Copy.ReportAProblem, typeof(ReportPage)),
                (Copy.ThingsToDo, typeof(TTDOnBoardingPage)),
                (Copy.PublicEventsPageTitle, typeof(PublicEventsPage)),
                (Copy.CouncilNews, typeof(NewsPage)),
            };
            foreach (var (text, page) in tiles)
            {
                phone.Tap(text);
                phone.Until(() => page.IsInstanceOfType(phone.Page), page.Name);
                // Back must return home before the next tile is tried.
                phone.Back();
                phone.Until(() => phone.Page is HomePage, "the home page again");
            }
        }

        [Fact]
        public void AddressSearchWaitsForTypingToStopAndSkipsRepeats()
        {
            var phone = Phone.Start();
            phone.Tap("Skip");
            phone.Tap("Set up My Place");

            // Three Type calls with no pause between, retried together until all succeed, stand
            // for fast typing.
            phone.Until(() => new[] { "Smi", "Smit", "Smith " }.All(t => phone.Screen.Type("search#1", t) == null), "quick typing");
            phone.See("12 Smith Street, Edge Hill 4870");
            // Retypes the search text without its trailing space.
            phone.Type("search#1", "Smith");

            // One lookup in all, for Smith: the quickly replaced texts were never sent, Smith with
            // a trailing space went as Smith, and retyping Smith was skipped as a repeat.
            Assert.EndsWith("=Smith", Assert.Single(Phone.Requests("GET", "/address-lookup")).Path);
        }
    }
}
