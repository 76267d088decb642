/*
 * Caches app-wide state fetched through the API service: categories with pre-rendered map pin
 * images, feature summaries for a download area, and event summaries for the last date range and
 * category set. GetCategories fetches categories once and renders unselected and selected pin
 * bitmaps per icon name and colour into _pinImageCache. The icon getters read that cache and fall
 * back to its default entry, which each rebuild adds, so they expect GetCategories to have run
 * first. GetFeatureSummaries reuses features while a requested view stays inside the current area;
 * otherwise it replaces the area and downloads again. The service also wraps the push-notification
 * permission check and a prompt that opens the settings screen.
 */
using Acr.UserDialogs;
using PriteTia.Helpers;
using PriteTia.Interfaces;
using PriteTia.Models;
using MvvmCross.Logging;
using Newtonsoft.Json;
using Polly;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace PriteTia.Services
{
    public class AppStateService : IAppStateService
    {
        private readonly IApiService _apiService;
        private readonly IImageConverterService _imageConverterService;
        private readonly IMvxLog _mvxLog;
        private readonly IPushNotificationPermissionService _pushNotificationPermissionService;
        private readonly IUserDialogs _userDialogs;
        private readonly IHelperSettings _helperSettings;

        /// <summary>
        /// Pin images keyed by icon name and colour, each holding unselected and selected image
        /// bytes; every rebuild clears the cache and refills it.
        /// </summary>
        private readonly ThingsToDoIconCache _pinImageCache;
        private Categories _categories;
        /// <summary>
        /// Set by RecreateCategoriesCache and cleared only at the end of a rebuild that completes.
        /// </summary>
        private bool _recreateIconCache;

        /// <summary>
        /// These three fields record the date range and category ids that _eventsForDateRange was
        /// fetched for; ShouldRefreshEvents compares each request against them.
        /// </summary>
        private DateTime _startEventRangeDate;
        private DateTime _endEventRangeDate;
        private List<EventSummary> _eventsForDateRange;
        private IList<int> _selectedEventCategoryIds = new List<int>();

        public AppStateService(
            IApiService apiService,
            IImageConverterService imageConverterService,
            IMvxLog mvxLog,
            IPushNotificationPermissionService pushNotificationPermissionService,
            IUserDialogs userDialogs,
            IHelperSettings helperSettings)
        {
            _apiService = apiService;
            _imageConverterService = imageConverterService;

            _mvxLog = mvxLog;
            _pushNotificationPermissionService = pushNotificationPermissionService;
            _userDialogs = userDialogs;
            _helperSettings = helperSettings;
            _pinImageCache = new ThingsToDoIconCache();
        }

        /// <summary>
        /// Returns the cached categories when present; otherwise fetches them and rebuilds the icon
        /// cache. If the fetch throws, _categories is still null, so the error is logged and null
        /// is returned. If only the rebuild throws, the fetched categories are returned with a
        /// partly built cache.
        /// </summary>
        public async Task<Categories> GetCategories()
        {
            if (_categories != null)
            {
                if (_recreateIconCache)
                {
                    RebuildCategoriesCache();
                }
                return _categories;
            }

            try
            {
                _categories = await _apiService.GetCategories();
                RebuildCategoriesCache();
                return _categories;
            }
            catch (Exception ex)
            {
                _mvxLog.ErrorException($"Get Categories failed", ex);
            }

            return _categories;
        }

        /// <summary>
        /// Clearing _categories makes the next GetCategories call fetch again, and that fetch
        /// rebuilds the icons.
        /// </summary>
        public void RecreateCategoriesCache()
        {
            _recreateIconCache = true;
            _categories = null;
        }

        /// <summary>
        /// Android renders every pin view in one batch call, while other platforms render one view
        /// at a time. Null categories pass null lists, which leaves only the default icon in the
        /// cache.
        /// </summary>
        private void RebuildCategoriesCache()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                RebuildCacheAndroid(_categories?.ThingsToDo, _categories?.PublicFacilities);
            }
            else
            {
                RebuildCacheIos(_categories?.ThingsToDo, _categories?.PublicFacilities);
            }

            _recreateIconCache = false;
        }

        /// <summary>
        /// Starts null and is set from the caller's bounds on the first GetFeatureSummaries call;
        /// after that it changes only when a request falls outside it.
        /// </summary>
        public MapAreaModel CurrentAreaForFeatures { get; private set; }
        public FeatureSummaryList FeaturesInTheCurrentArea { get; private set; }


        public async Task<FeatureSummaryList> GetFeatureSummaries(double swLat, double swLon, double neLat, double neLon, 
            IEnumerable<int> featureIds, bool isInitial = false)
        {
            _mvxLog.Debug("-------------- GetFeatureSummaries start ----------------");

            // Seeding with the requested bounds means the first request is compared with an equal
            // area rather than with null.
            if (CurrentAreaForFeatures == null)
            {
                CurrentAreaForFeatures = new MapAreaModel()
                {
                    SouthWestLat = swLat,
                    SouthWestLon = swLon,
                    NorthEastLat = neLat,
                    NorthEastLon = neLon,
                };
            }

            var newArea = new MapAreaModel()
            {
                SouthWestLat = swLat,
                SouthWestLon = swLon,
                NorthEastLat = neLat,
                NorthEastLon = neLon,
            };


            // Determine if new area is inside our current download area.
            if (CurrentAreaForFeatures.IsInside(newArea))
            {
                // A null or empty list counts as missing, so an area with no features is requested
                // again on each call. featureIds is not compared, so a different filter gets the
                // earlier features back until ResetFeatureSummaries clears them. FromCache tells
                // the caller whether the list was reused.
                if ((FeaturesInTheCurrentArea?.Features == null || FeaturesInTheCurrentArea.Features.Count == 0))
                {
                    FeaturesInTheCurrentArea = await DownloadFeaturesForCurrentArea(featureIds.ToList(), isInitial);
                    if (FeaturesInTheCurrentArea != null)
                    {
                        FeaturesInTheCurrentArea.FromCache = false;
                    }
                }
                else
                {
                    FeaturesInTheCurrentArea.FromCache = true;
                }
                _mvxLog.Debug("-------------- GetFeatureSummaries end for insider ----------------");
                return FeaturesInTheCurrentArea;
            }
            else
            {
                // Recenter our download area
                CurrentAreaForFeatures = CurrentAreaForFeatures.CombineWith(newArea).Scale(2);
                // The download uses CurrentAreaForFeatures as replaced on the line above, not the
                // requested bounds, so later views inside that area take the cached branch.
                FeaturesInTheCurrentArea = await DownloadFeaturesForCurrentArea(featureIds.ToList(), isInitial);
                // As in the inside branch, FromCache is set only when there is a list.
                if (FeaturesInTheCurrentArea != null)
                {
                    FeaturesInTheCurrentArea.FromCache = false;
                }
                _mvxLog.Debug("-------------- GetFeatureSummaries ends  ----------------");
                return FeaturesInTheCurrentArea;
            }
        }

        /// <summary>
        /// Only the features are cleared and the area is kept, so the next request inside the area
        /// takes the download path because Features is null.
        /// </summary>
        public void ResetFeatureSummaries()
        {
            FeaturesInTheCurrentArea = null;
        }

        /// <summary>
        /// Always queries the stored area rather than any bounds passed by the caller.
        /// </summary>
        private async Task<FeatureSummaryList> DownloadFeaturesForCurrentArea(List<int> featureIds, bool isInitial)
        {
            return await _apiService.GetFeatureSummaries(
                CurrentAreaForFeatures.SouthWestLat,
                CurrentAreaForFeatures.SouthWestLon,
                CurrentAreaForFeatures.NorthEastLat,
                CurrentAreaForFeatures.NorthEastLon,
                featureIds.ToList(),
                isInitial
            );
        }

        /// <summary>
        /// Adds the default icon first, then renders each category once per distinct key. When
        /// several categories share an icon name and colour, the first one rendered is kept.
        /// </summary>
        private void RebuildCacheIos(IEnumerable<ThingsToDo> thingsToDoCategories, IEnumerable<ThingsToDo> thingsToDoPublicFacilities)
        {
            _pinImageCache.Clear();
            CreateDefaultIconsIos();
            thingsToDoCategories ??= new ThingsToDo[] { };
            thingsToDoPublicFacilities ??= new ThingsToDo[] { };
            var allPins = thingsToDoCategories.Union(thingsToDoPublicFacilities);

            foreach (var thingToDoCategory in allPins)
            {
                var key = new ThingsToDoIconCache.Key(thingToDoCategory.IconName, thingToDoCategory.IconColour);
                if (!_pinImageCache.ContainsKey(key))
                {
                    var values = new ThingsToDoIconCache.Value(
                        _imageConverterService.ConvertViewToImageBytes(thingToDoCategory.ToUnselectedPinView()),
                        _imageConverterService.ConvertViewToImageBytes(thingToDoCategory.ToSelectedPinView()));

                    _pinImageCache[key] = values;
                }
            }
        }

        /// <summary>
        /// Collects (key, unselected view, selected view) tuples, with the default first, and
        /// converts them in one call. Views whose key repeats are still rendered, but only the
        /// first result for each key is stored.
        /// </summary>
        private void RebuildCacheAndroid(IEnumerable<ThingsToDo> thingsToDoCategories,
            IEnumerable<ThingsToDo> thingsToDoPublicFacilities)
        {
            _pinImageCache.Clear();

            var viewList = new List<(ThingsToDoIconCache.Key, View, View)>
            {
                (ThingsToDoIconCache.Key.Default, ThingsToDoCategoryExtensions.CreateDefaultUnselectedPinView(),
                    ThingsToDoCategoryExtensions.CreateDefaultSelectedPinView())
            };

            thingsToDoCategories ??= Array.Empty<ThingsToDo>();
            thingsToDoPublicFacilities ??= Array.Empty<ThingsToDo>();

            var allThings = thingsToDoCategories.Union(thingsToDoPublicFacilities);

            viewList.AddRange(allThings.Select(c =>
                (new ThingsToDoIconCache.Key(c.IconName, c.IconColour), c.ToUnselectedPinView(), c.ToSelectedPinView())));

            var results = _imageConverterService.ConvertViewsToImageBytes(viewList);

            foreach (var (key, unselected, selected) in results)
            {
                if (!_pinImageCache.ContainsKey(key))
                {
                    _pinImageCache[key] = new ThingsToDoIconCache.Value(unselected, selected);
                }
            }
        }

        private void CreateDefaultIconsIos()
        {
            _pinImageCache[ThingsToDoIconCache.Key.Default] = new ThingsToDoIconCache.Value(
                _imageConverterService.ConvertViewToImageBytes(ThingsToDoCategoryExtensions.CreateDefaultUnselectedPinView()),
                _imageConverterService.ConvertViewToImageBytes(ThingsToDoCategoryExtensions.CreateDefaultSelectedPinView()));
        }

        /// <summary>
        /// An unknown key falls back to the default bytes, but the descriptor id still uses the
        /// requested name. For example, "pool" and "blue" give "pool_blue_unselected_" followed by
        /// the theme preference, so each theme gets its own id.
        /// </summary>
        public BitmapDescriptor GetThingsToDoUnselectedIcon(string iconName, string iconColour)
        {
            var key = new ThingsToDoIconCache.Key(iconName, iconColour);
            return BitmapDescriptorFactory.FromStream(
                new MemoryStream(
                    _pinImageCache.ContainsKey(key)
                        ? _pinImageCache[key].UnselectedPinImageBytes
                        : _pinImageCache[ThingsToDoIconCache.Key.Default].UnselectedPinImageBytes),
                $"{iconName}_{iconColour}_unselected_{_helperSettings.AppThemePreference}");
        }

        /// <summary>
        /// Mirrors the unselected getter, with "selected" in the id and the selected bytes.
        /// </summary>
        public BitmapDescriptor GetThingsToDoSelectedIcon(string iconName, string iconColour)
        {
            var key = new ThingsToDoIconCache.Key(iconName, iconColour);

            return BitmapDescriptorFactory.FromStream(
                new MemoryStream(_pinImageCache.ContainsKey(key)
                    ? _pinImageCache[key].SelectedPinImageBytes
                    : _pinImageCache[ThingsToDoIconCache.Key.Default].SelectedPinImageBytes),
                $"{iconName}_{iconColour}_selected_{_helperSettings.AppThemePreference}");
        }

        /// <summary>
        /// Plain state held for other code; nothing in this class reads it.
        /// </summary>
        public EventOccurrence UpdatedEventNotificationOccurrence { get; set; }

        /// <summary>
        /// Returns true when nothing is cached, either date differs, or the id counts differ.
        /// Otherwise it sorts both lists and compares them position by position. Equal counts keep
        /// newIDs[i] in range. Cached [3,1] against new [1,3] sorts equal and gives false, while
        /// [1,2] against [1,4] gives true.
        /// </summary>
        public bool ShouldRefreshEvents(DateTime startDate, DateTime endDate, IList<int> categoryIDs)
        {
            if (_eventsForDateRange is null || startDate != _startEventRangeDate
                                            || endDate != _endEventRangeDate
                                            || categoryIDs.Count != _selectedEventCategoryIds.Count)
            {
                return true;
            }

            var originalIDs = _selectedEventCategoryIds.OrderBy((i) => i).ToList();
            var newIDs = categoryIDs.OrderBy((i) => i).ToList();
            var compareIDs = originalIDs.Where((t, i) => t != newIDs[i]).ToList();
            return compareIDs.Any();
        }

        public async Task<List<EventSummary>> GetEventSummaries(DateTime startDate, DateTime endDate, 
            IList<int> categoryIDs, ILoadAware loadAware)
        {
            if (!ShouldRefreshEvents(startDate, endDate, categoryIDs))
            {
                return _eventsForDateRange;
            }

            // Reached only when ShouldRefreshEvents says the cache is stale.
            var events = await _apiService.GetEventSummaries(startDate, endDate, categoryIDs.ToList());
            if (events is null)
            {
                // Dropping the list forces a refetch next time, even though the old range fields
                // stay in place.
                _eventsForDateRange = null;
                return null;
            }

            _startEventRangeDate = startDate;
            _endEventRangeDate = endDate;
            // Stores the caller's list by reference, so if the caller later changes it,
            // ShouldRefreshEvents compares against the changed contents.
            _selectedEventCategoryIds = categoryIDs;
            _eventsForDateRange = events;

            return _eventsForDateRange;
        }

        public void ResetEventSummaries()
        {
            _eventsForDateRange = null;
        }

        public bool CheckIfNotificationsEnabled()
        {
            return _pushNotificationPermissionService.CheckPushNotificationPermission();
        }

        /// <summary>
        /// Only a confirmed dialog opens the settings screen; a cancel does nothing.
        /// </summary>
        public async Task PromptPushNotificationsPermissions()
        {
            var result = await _userDialogs.ConfirmAsync(
                                     new ConfirmConfig()
                                     {
                                         Message = Copy.NoNotificationsMessage,
                                         OkText = "Change Settings"
                                     }
                                 );

            if (result)
            {
                _pushNotificationPermissionService.NavigateToSettings();
            }
        }
    }
}
