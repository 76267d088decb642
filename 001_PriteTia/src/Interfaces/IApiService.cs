/*
 * Declares the app's data operations against its own backend and Google address services. These
 * cover notification and event subscriptions, reports and feedback, the device session, news,
 * categories, address lookups, map features, events and notification history. Subscription, report
 * and feedback calls report their outcome as a bool, while the other calls return model objects.
 * Session methods cover creating, replacing and partly updating a session, plus separate setup and
 * detail-check steps. The subscription calls take a CancellationToken so those requests can be
 * cancelled.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using PriteTia.Models;
using PriteTia.Models.DTO;

namespace PriteTia.Interfaces
{
    public interface IApiService
    {
        Task<GoogleAddressList> GetGoogleAddressesList(string input);
        Task<GoogleAddress> GetGoogleAddressAsync(string placeid);
        Task<GeoCodeAddress> GetGeoCodeAddress(double lat, double lng);
        Task<Address> GetAddress(double lat, double lng);

        /// <summary>
        /// The pref string becomes part of the request path in IPriteTiaApi.
        /// </summary>
        Task<bool> PostNotifPref(string pref, CancellationToken cancellationToken);
        Task<bool> DeleteNotifPref(string pref, CancellationToken cancellationToken);

        Task<bool> PostEventSubscription(int eventId, CancellationToken cancellationToken);
        Task<bool> DeleteEventSubscription(int eventId, CancellationToken cancellationToken);

        Task<bool> CreateReport(Report report);
        Task<bool> CreateFeedback(FeedbackMessage message);

        /// <summary>
        /// useEtag defaults to true; the matching IPriteTiaApi endpoint takes an If-None-Match
        /// header value.
        /// </summary>
        Task<Session> GetSession(bool useEtag = true);
        Task CheckSessionDetails();
        Task<SessionPostResponse> PostSession(SessionRequest request);
        Task<Session> PutSessionUpdateNotifications(int addressId, List<string> notificationTopics);
        Task<Session> PutSetupSession(int addressId, string token, List<string> notificationTopics);
        Task<Session> PatchSessionRemoveAddress();
        Task<Session> PatchSessionUpdateAddress(int newAddressId);
        Task<Session> PatchSessionUpdatePushToken(string newPushToken);
        Task SetupSession();

        Task<List<NewsItem>> GetNewsItems();

        Task<Categories> GetCategories();

        Task<List<Address>> GetAddresses(string term);

        /// <summary>
        /// Takes the south-west and north-east corners of a map box plus category ids; the lower
        /// layer sends the ids as repeated categoryId query values.
        /// </summary>
        Task<FeatureSummaryList> GetFeatureSummaries(double swLat, double swLon, double neLat, double neLon, List<int> featureIds, bool isInitial);

        Task<Feature> GetFeature(int id);

        Task<List<EventSummary>> GetEventSummaries(DateTime startDate, DateTime endDate, List<int> categoryIds);
        Task<List<EventSummary>> GetEventSummariesSearch(string search);

        Task<Event> GetEvent(int eventSummaryId);

        Task<List<NotificationHistory>> GetNotificationHistory();
    }
}
