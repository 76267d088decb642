/*
 * Tests the Things-to-do map: its one-time introduction, the first feature query, pin details and
 * directions, a failed detail fetch, address search, the my-location button with and without
 * permission, and layer filters. AtTheMap walks a first run through both introductions onto a
 * loaded map. Query and CategoryIds pull numbers out of recorded request paths, so the assertions
 * check the area and categories the app asked for. One test stops the shared API server and
 * restarts it in a finally block.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using PriteTia.Views;
using StandIns;
using Xunit;

namespace PriteTia.Tests
{
    /// <summary>B12 the Things-to-do map, B13 map layers, B14 the Things-to-do introduction.</summary>
    public class ThingsToDoTests
    {
        /// <summary>A first run that goes from home through the introduction (Skip) to the loaded map.</summary>
        private static Phone AtTheMap(Action device = null)
        {
            // The device action is passed through so a test can set device state, such as location
            // permission, before start.
            var phone = Phone.Start(device: device);
            phone.Tap("Skip");
            phone.Tap("Continue");
            phone.Tap("Done");
            phone.Tap("Things to do");
            // This second Skip passes the Things-to-do introduction that shows on the first visit.
            phone.Tap("Skip");
            // Seeing a pin label means the features have loaded.
            phone.See("Cairns Art Gallery");
            return phone;
        }

        /// <summary>
        /// Takes the first value after "name=" made of digits, minus signs and dots; for example
        /// "swlat=-16.95&amp;" gives -16.95. If the name is missing, the group is empty and
        /// double.Parse throws, which fails the test.
        /// </summary>
        private static double Query(string path, string name) => double.Parse(Regex.Match(path, name + "=([-0-9.]+)").Groups[1].Value);

        private static int[] CategoryIds(string path) =>
            Regex.Matches(path, "categoryId=([0-9]+)").Select(m => int.Parse(m.Groups[1].Value)).OrderBy(i => i).ToArray();

        [Fact]
        public void IntroductionComesBeforeTheFirstVisitOnly()
        {
            var phone = Phone.StartAtHome();

            phone.Tap("Things to do");
            Assert.IsType<TTDOnBoardingPage>(phone.Page);
            // Next and Continue step through the introduction instead of skipping it.
            phone.Tap("Next");
            phone.Tap("Continue");
            phone.Until(() => phone.Page is ThingsToDoPage, "the map");
            phone.Back();
            // On the second visit the map must open directly.
            phone.Tap("Things to do");

            phone.Until(() => phone.Page is ThingsToDoPage, "the map without the introduction");
        }

        [Fact]
        public void MapShowsTheAreasThingsToDoAndAPinOpensItsDetailsAndDirections()
        {
            var phone = AtTheMap();

            // The first request asks for the default area (around -16.9186, 145.7781) and the things-to-do categories only.
            var request = Phone.Requests("GET", "/feature-summaries").First().Path;
            // The default centre must lie between the box's south-west and north-east corners.
            Assert.InRange(-16.9186, Query(request, "swlat"), Query(request, "nelat"));
            Assert.InRange(145.7781, Query(request, "swlon"), Query(request, "nelon"));
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, CategoryIds(request));
            // The default categories leave toilets off the map.
            Assert.DoesNotContain("Esplanade Toilets", phone.Text);

            phone.Tap("Cairns Art Gallery");
            phone.See("40 Abbott Street, Cairns City, 4870");
            // Tapping a pin makes exactly one detail request.
            Assert.Single(Phone.Requests("GET", "/feature/"));
            phone.Tap("FeatureTitle");
            phone.See("Mon – Sat 9am – 5pm");
            phone.Tap("Directions");

            // Directions start at the device's position and end at the thing's street address,
            // with spaces URL-encoded.
            phone.Until(() => DeviceState.Opened.Any(o => o.StartsWith("browser: https://www.google.com.au/maps/dir/-16.91") && o.Contains("/40%20Abbott%20Street")), "directions from the device's position");
        }

        [Fact]
        public void AThingWhoseDetailsCannotBeFetchedLeavesTheMap()
        {
            var phone = AtTheMap();
            // Stopping the server makes the detail fetch fail; GetResult blocks until the stop
            // completes.
            PriteTiaApi.ApiServer.StopAsync().GetAwaiter().GetResult();
            try
            {
                phone.Tap("Cairns Art Gallery");
                MainLoop.RunFor(TimeSpan.FromSeconds(8)); // room for the failed request and any retries (1 + 2 + 3 s)

                phone.Settle();
                // The map stays on top and no detail page is pushed.
                Assert.IsType<ThingsToDoPage>(phone.Page);
            }
            finally
            {
                // The server is restarted for the tests that follow.
                PriteTiaApi.ApiServer.StartAsync().GetAwaiter().GetResult();
            }
        }

        [Fact]
        public void SearchedAddressGetsAPin()
        {
            var phone = AtTheMap();

            // "toolbar#2" opens the address search.
            phone.Tap("toolbar#2");
            phone.Type("search#1", "Esplanade");
            phone.Tap("Cairns Esplanade, The Esplanade");

            phone.Until(() => phone.Screen.Describe().Contains("  » Cairns Esplanade, The Esplanade, Cairns City QLD 4870, Australia"), "the address pin");
            // Typing may bring several autocomplete calls, but choosing a suggestion brings one
            // details lookup.
            Assert.NotEmpty(Phone.Requests("GET", "/maps/api/place/autocomplete/json?input=Esplanade"));
            Assert.Single(Phone.Requests("GET", "/maps/api/place/details/json"));
        }

        [Fact]
        public void MyLocationPinsTheDevicesAddress()
        {
            var phone = AtTheMap();

            // "button#1" is the my-location button.
            phone.Tap("button#1");

            phone.See("» The Esplanade, Cairns City 4870");
            // The device's position is reverse-geocoded exactly once.
            Assert.Single(Phone.Requests("GET", "/maps/api/geocode/json?latlng=-16.9186"));
        }

        [Fact]
        public void MyLocationWithoutPermissionSaysLocationIsUnavailable()
        {
            // Location permission is denied before start.
            var phone = AtTheMap(() => DeviceState.Permissions["Location"] = false);

            phone.Tap("button#1");

            phone.See(Copy.LocationServicesUnavailableError);
            phone.Tap("OK");
            // Without permission, no geocode request is sent.
            Assert.Empty(Phone.Requests("GET", "/maps/api/geocode"));
        }

        [Fact]
        public void ChangedLayersReloadTheMapWithTheirCategories()
        {
            var phone = AtTheMap();
            // Counting the earlier calls isolates the reload request made after the layers change.
            var before = Phone.Requests("GET", "/feature-summaries").Length;

            phone.Tap("toolbar#1");
            Assert.IsType<ThingsToDoFiltersPage>(phone.Page);
            phone.Tap("Toilets");
            // One tap turns a layer on and the other turns one off, which the ids show as one
            // category swapped for another.
            phone.Tap("Playgrounds");
            phone.Back();

            phone.See("Esplanade Toilets");
            Assert.DoesNotContain("Fogarty Park Playground", phone.Text);
            // Leaving the filters brings exactly one new feature request.
            var request = Phone.Requests("GET", "/feature-summaries").Skip(before).Single().Path;
            Assert.Equal(new[] { 2, 3, 4, 5, 6, 31 }, CategoryIds(request));
        }
    }
}
