/*
 * Refit definition of the backend REST endpoints; every request asks for JSON. Subscription,
 * report and feedback calls return the raw HttpResponseMessage for the caller to inspect. Session
 * create, replace and patch calls return the parsed body. Most GET endpoints return an ApiResponse
 * wrapper and take an etag sent as If-None-Match, so callers can see the status of conditional
 * requests.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using PriteTia.Models;
using PriteTia.Models.DTO;
using Refit;

namespace PriteTia.Interfaces
{
    [Headers("Accept: application/json")]
    public interface IPriteTiaApi
    {
        /// <summary>
        /// pref is placed in the path, so the same value names the subscription for both POST and
        /// DELETE.
        /// </summary>
        [Post("/notification-subscription/{pref}")]
        Task<HttpResponseMessage> PostNotifPref(string pref, CancellationToken cancellationToken);

        [Delete("/notification-subscription/{pref}")]
        Task<HttpResponseMessage> DeleteNotifPref(string pref, CancellationToken cancellationToken);

        [Post("/event-subscription/{eventId}")]
        Task<HttpResponseMessage> PostEventSubscription(int eventId, CancellationToken cancellationToken);

        [Delete("/event-subscription/{eventId}")]
        Task<HttpResponseMessage> DeleteEventSubscription(int eventId, CancellationToken cancellationToken);

        /// <summary>
        /// Sends a multipart form with a fixed boundary; part names are aliased with surrounding
        /// quote characters, and coordinates and category id travel as strings.
        /// </summary>
        [Multipart("----MyGreatBoundary")]
        [Post("/report-problem")]
        Task<HttpResponseMessage> CreateReport([AliasAs("\"files\"")]IEnumerable<StreamPart> fileStreamParts, [AliasAs("\"address\"")] string address, [AliasAs("\"categoryId\"")] string categoryId, [AliasAs("\"comments\"")] string comments, [AliasAs("\"email\"")] string email, [AliasAs("\"lat\"")] string lat, [AliasAs("\"lon\"")] string lon, [AliasAs("\"name\"")] string name, [AliasAs("\"phoneNumber\"")] string phoneNumber);

        [Post("/feedback")]
        Task<HttpResponseMessage> CreateFeedback([Body]FeedbackMessage message);

        [Post("/session")]
        Task<SessionPostResponse> PostSession([Body] SessionRequest request);

        [Put("/session")]
        Task<Session> PutSession([Body] PutSessionRequest request);

        [Patch("/session")]
        Task<Session> PatchSession([Body] PatchSessionRequest request);

        /// <summary>
        /// Sending an earlier etag lets the server reply without a body when nothing changed;
        /// ApiResponse exposes that status.
        /// </summary>
        [Get("/session")]
        Task<ApiResponse<Session>> GetSession([Header("If-None-Match")] string etag);

        [Get("/news")]
        Task<ApiResponse<List<NewsItem>>> GetNewsItems([Header("If-None-Match")] string etag);

        [Get("/categories")]
        Task<ApiResponse<Categories>> GetCategories([Header("If-None-Match")] string etag);

        /// <summary>
        /// The search term is bound through the query string written in the route template.
        /// </summary>
        [Get("/address-lookup?search={term}")]
        Task<List<PriteTia.Models.Address>> GetAddresses(string term);

        /// <summary>
        /// featureIds go out as repeated categoryId query values, e.g. ids 3 and 7 become
        /// categoryId=3&amp;categoryId=7.
        /// </summary>
        [Get("/feature-summaries")]
        Task<ApiResponse<FeatureSummaryList>> GetFeatureSummaries(double swlat, double swlon, double nelat, double nelon,
            bool isInitial, [AliasAs("categoryId")] [Query(CollectionFormat.Multi)]
            List<int> featureIds, [Header("If-None-Match")] string etag);

        [Get("/feature/{id}")]
        Task<ApiResponse<Feature>> GetFeature(int id, [Header("If-None-Match")] string etag);

        /// <summary>
        /// Dates must already be formatted as strings; category ids use the same repeated
        /// categoryId form.
        /// </summary>
        [Get("/event-summaries")]
        Task<ApiResponse<List<PriteTia.Models.EventSummary>>> GetEventSummaries(string startDate, string endDate,
            [AliasAs("categoryId")] [Query(CollectionFormat.Multi)]
            List<int> categoryIds, [Header("If-None-Match")] string etag);

        [Get("/event/{eventSummaryId}")]
        Task<ApiResponse<Event>> GetEvent(int eventSummaryId, [Header("If-None-Match")] string etag);

        [Get("/notificationhistory")]
        Task<ApiResponse<List<NotificationHistory>>> GetNotificationHistory([Header("If-None-Match")] string etag);

        [Get("/event-summaries/search?search={term}")]
        Task<List<EventSummary>> GetEventSummariesSearch(string term);
    }
}
