/*
 * Serves shared app-wide data: categories, map feature summaries and event summaries, each paired
 * with a reset or recreate method. It also builds things-to-do map icons in unselected and
 * selected forms. Callers can ask ShouldRefreshEvents whether a date range and category set need
 * fresh data before calling GetEventSummaries. That call takes an ILoadAware so it can reflect
 * loading state. The service also checks push notification permission and prompts for it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PriteTia.Models;
using Xamarin.Forms.GoogleMaps;

namespace PriteTia.Interfaces
{
    public interface IAppStateService
    {
        Task<Categories> GetCategories();

        Task<FeatureSummaryList> GetFeatureSummaries(double swLat, double swLon, double neLat, double neLon,
            IEnumerable<int> featureIds, bool isInitial);

        void ResetFeatureSummaries();

        BitmapDescriptor GetThingsToDoUnselectedIcon(string iconName, string iconColour);

        BitmapDescriptor GetThingsToDoSelectedIcon(string iconName, string iconColour);

        EventOccurrence UpdatedEventNotificationOccurrence { get; set; }

        bool ShouldRefreshEvents(DateTime startDate, DateTime endDate, IList<int> categoryIDs);

        Task<List<EventSummary>> GetEventSummaries(DateTime startDate, DateTime endDate, IList<int> categoryIDs, ILoadAware loadAware);

        void ResetEventSummaries();

        bool CheckIfNotificationsEnabled();

        Task PromptPushNotificationsPermissions();

        void RecreateCategoriesCache();
    }
}
