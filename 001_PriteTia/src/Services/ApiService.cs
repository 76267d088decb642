/*
 * Wraps the app's own REST API and the Google Maps web API behind IApiService, with retries,
 * response caching and device-session bookkeeping. Each public method builds a fresh Refit client
 * and runs its request through PollyWrapper, which retries transient failures when the device has
 * internet and otherwise returns a new T() instead of throwing. Cached reads also pass through
 * CacheWrapper, which sends the stored ETag and keeps responses in the barrel. Session state such
 * as the device key, push token, address and notification preferences lives in IHelperSettings and
 * is shared across methods. SetupSession creates a session when no device key exists, then
 * CheckSession makes the server session match the local settings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Refit;
using MonkeyCache;
using Xamarin.Essentials;
using Polly;
using PriteTia.Models;
using PriteTia.Interfaces;
using PriteTia.Helpers;
using PriteTia.Converters;
using Xamarin.Forms;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using MvvmCross.Logging;
using System.Threading;

namespace PriteTia.Services
{
    public class ApiService : IApiService
    {
        /// <summary>
        /// Google calls are (de)serialized with snake_case names and own-API calls with camelCase
        /// names, so each backend gets its own settings. Both are built once in the constructor and
        /// reused by every client created later.
        /// </summary>
        RefitSettings _googleApiRefitSettings;
        RefitSettings _priteTiaApiRefitSettings;
        readonly IAppSettings _appSettings;
        readonly IHelperSettings _helperSettings;
        readonly IPushNotificationService _notificationService;
        readonly System.Net.IWebProxy _webProxy;
        readonly IBarrel _barrel;
        readonly IMvxLog _mvxLog;

        /// <summary>
        /// Any platform other than Android gets the iOS key.
        /// </summary>
        private string GetAppKey() => Device.RuntimePlatform == Device.Android ? _appSettings.AndroidAppKey : _appSettings.IosAppKey;
        private string GetDeviceKey() => _helperSettings.DeviceKey;
        private string GetApiVersion() => _appSettings.ApiVersion;
        
        public ApiService(IWebProxy webProxy,
            IAppSettings appSettings,
            IHelperSettings helperSettings,
            IPushNotificationService notificationService,
            IBarrel barrel,
            IMvxLog mvxLog)
        {
            _appSettings = appSettings;
            _helperSettings = helperSettings;
            _notificationService = notificationService;
            _webProxy = webProxy;
            _barrel = barrel;
            _mvxLog = mvxLog;

            // Starts the instance with the device-key loading flag cleared; SetupSession sets it
            // to true only while it runs.
            _helperSettings.LoadingDeviceKey = false;

            _googleApiRefitSettings = new RefitSettings
            {
                ContentSerializer = new NewtonsoftJsonContentSerializer(new JsonSerializerSettings
                {
                    ContractResolver = new SnakeCasePropertyNamesContractResolver(),
                    Converters = { new StringEnumConverter() }
                })
            };

            // Null-valued properties are left out of request bodies, so a PatchSessionRequest with
            // an unset string PushToken sends no PushToken field. Dates are written to the minute,
            // with no seconds or time zone.
            _priteTiaApiRefitSettings = new RefitSettings
            {
                ContentSerializer = new NewtonsoftJsonContentSerializer(new JsonSerializerSettings
                {
                    ContractResolver = new CamelCasePropertyNamesContractResolver(),
                    Converters = { new StringEnumConverter() },
                    NullValueHandling = NullValueHandling.Ignore,
                    DateFormatString = "yyyy-MM-dd HH:mm"
                })
            };
        }

        /// <summary>
        /// A new HttpClient and Refit proxy is created on every call, so nothing is shared between
        /// requests except the serializer settings. The base URL falls back to a fixed default only
        /// when the setting is null.
        /// </summary>
        private IGoogleApi GoogleApiRestService()
        {
            var httpClient = new HttpClient(new HttpClientHandler() { Proxy = _webProxy, UseProxy = true })
            {
                BaseAddress = new Uri(_appSettings.GoogleApiBaseUrl ?? "https://maps.googleapis.com/maps/api")
            };

            return RestService.For<IGoogleApi>(httpClient, _googleApiRefitSettings);
        }

        private IPriteTiaApi PriteTiaApiRestService()
        {
            // The handler receives the three getters as delegates rather than their current
            // values.
            var httpClient = new HttpClient(new GalmeliaHttpClientHandler(GetAppKey, GetDeviceKey, GetApiVersion)
                { Proxy = _webProxy, UseProxy = true })
            {
                BaseAddress = new Uri(_appSettings.BaseUrl)
            };

            return RestService.For<IPriteTiaApi>(httpClient, _priteTiaApiRefitSettings);
        }

        /// <summary>
        /// Never throws for offline state, exhausted retries or non-retried errors; each of these
        /// yields a new T(). For bool this is false, which is how the IsSuccessfulResponse-based
        /// calls report failure. Waits grow by one second per attempt: with the default retryCount
        /// of 3 the waits are 1 s, 2 s and 3 s, so there are up to 4 attempts and 6 s of waiting.
        /// With retryCount 0 there is a single attempt.
        /// </summary>
        private async Task<T> PollyWrapper<T>(Func<Task<T>> function, int retryCount = 3)
            where T : new()
        {
            var result = new T();
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    // 404 and 403 are excluded by the predicate, so they are not retried and go
                    // straight to the catch below. Other ApiExceptions, including those from
                    // EnsureSuccessStatusCodeAsync in CacheWrapper, are retried, as are
                    // HttpRequestExceptions such as those from EnsureSuccessStatusCode in
                    // IsSuccessfulResponse.
                    result = await Policy.Handle<ApiException>(e =>
                                e.StatusCode != HttpStatusCode.NotFound && e.StatusCode != HttpStatusCode.Forbidden)
                            .Or<HttpRequestException>()
                            .WaitAndRetryAsync(retryCount, retryAttempt => TimeSpan.FromSeconds(retryAttempt))
                            .ExecuteAsync(function);
                }
                catch(Exception ex)
                {
                    // Failure is logged and the caller gets the same default object it would get
                    // offline.
                    _mvxLog.ErrorException("Api Error " + function.Method.Name, ex);
                    return result;
                }
            }
            return result;
        }

        /// <summary>
        /// The cached value is read first, so when offline the method returns whatever the barrel
        /// holds for the key without contacting the server. The request built by httpFunction is
        /// expected to carry the ETag the caller read from the barrel for the same key.
        /// </summary>
        private async Task<T> CacheWrapper<T>(Func<Task<ApiResponse<T>>> httpFunction, string key)
    where T : new()
        {
            var result = _barrel.Get<T>(key);

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                var httpResult = await httpFunction();

                // A 304 means the server accepted the sent ETag, so the cached content is returned
                // as is. The barrel entry is not rewritten, so its expiry stays where it was.
                if (httpResult.StatusCode == HttpStatusCode.NotModified)
                {
                    return result;
                }

                // Non-success statuses throw here, which lets PollyWrapper decide whether to
                // retry.
                var response = await httpResult.EnsureSuccessStatusCodeAsync();
                var cacheHeaders = response.Headers.CacheControl;
                result = response.Content;
                var eTag = response.Headers.ETag.Tag;
                
                // Cache lifetime follows the server's Cache-Control max-age, falling back to 600
                // seconds (10 minutes) when none is given, or no Cache-Control at all. The ETag is
                // stored so the next request can be conditional.
                _barrel.Add(key, result, cacheHeaders?.MaxAge ?? TimeSpan.FromSeconds(600), eTag);
            }

            return result;
        }
        
        /// <summary>
        /// Yields true or throws, and never returns false itself; a false result comes only from
        /// PollyWrapper's new bool().
        /// </summary>
        private async Task<bool> IsSuccessfulResponse(Func<Task<HttpResponseMessage>> httpFunction)
        {
            var httpResult = await httpFunction();
            httpResult.EnsureSuccessStatusCode();
            return true;
        }

        public async Task<GoogleAddressList> GetGoogleAddressesList(string input)
        {
            var googleApi = GoogleApiRestService();
            // All arguments except input and the key are fixed literals passed straight to
            // IGoogleApi.
            return await PollyWrapper(() => googleApi.GetGoogleAddressesList(input, _appSettings.GoogleMapsWebApiKey, "country:au", "-17.069,145.795", 50000, true, "AU"));
        }

        public async Task<GoogleAddress> GetGoogleAddressAsync(string placeid)
        {
            var googleApi = GoogleApiRestService();
            return await PollyWrapper(() => googleApi.GetGoogleAddress(placeid, _appSettings.GoogleMapsWebApiKey));
        }

        public async Task<GeoCodeAddress> GetGeoCodeAddress(double lat, double lng)
        {
            var googleApi = GoogleApiRestService();
            // Both coordinates go in one comma-joined string, for example 1.5 and 2.5 become
            // "1.5,2.5" when the culture uses '.' as decimal separator.
            return await PollyWrapper(() => googleApi.GetGeoCodeAddress($"{lat},{lng}", _appSettings.GoogleMapsWebApiKey, true));
        }
        
        public async Task<Address> GetAddress(double lat, double lng)
        {
            // The address carries the coordinates before any lookup, so every failure path below
            // still returns them with no street, suburb or postcode.
            var address = new Address
            {
                Lat = lat,
                Lon = lng
            };

            try
            {
                var googleAddress = await GetGeoCodeAddress(lat, lng);

                string streetAddress = "";

                // Only the first result is used; with no results or no components, the
                // coordinates-only address is returned.
                var addressComponents = googleAddress.Results.FirstOrDefault()?.AddressComponents;
                if (addressComponents == null) return address;

                // Street Number
                var streetNumber = addressComponents.FirstOrDefault(m => m.Types.Contains("street_number"));
                if (streetNumber != null)
                {
                    if (!string.IsNullOrWhiteSpace(streetAddress))
                    {
                        streetAddress += " ";
                    }
                    streetAddress += streetNumber.LongName;
                }

                // Premise
                var premise = addressComponents.FirstOrDefault(m => m.Types.Contains("premise"));
                if (premise != null)
                {
                    if (!string.IsNullOrWhiteSpace(streetAddress))
                    {
                        streetAddress += " ";
                    }
                    streetAddress += premise.LongName;
                }

                // Route
                var route = addressComponents.FirstOrDefault(m => m.Types.Contains("route"));
                if (route != null)
                {
                    if (!string.IsNullOrWhiteSpace(streetAddress))
                    {
                        streetAddress += " ";
                    }
                    streetAddress += route.LongName;
                }

                // Locality
                var locality = addressComponents.FirstOrDefault(m => m.Types.Contains("locality"));
                if (locality != null)
                {
                    if (!string.IsNullOrWhiteSpace(streetAddress))
                    {
                        streetAddress += ", ";
                    }
                    streetAddress += locality.LongName;
                }

                address.StreetAddress = streetAddress;

                // The first component tagged sublocality or sublocality_level_1 wins; if none
                // exists Suburb is left unset.
                var suburb = addressComponents.FirstOrDefault(m =>
                    m.Types.Contains("sublocality") ||
                    m.Types.Contains("sublocality_level_1"));
                if (suburb != null)
                {
                    address.Suburb = suburb.LongName;
                }

                var postcode = addressComponents.FirstOrDefault(m => m.Types.Contains("postal_code"));
                if (postcode != null)
                {
                    address.Postcode = postcode.LongName;
                }
            }
            catch(Exception ex)
            {
                // Any exception in the lookup or parsing is logged and swallowed, and the partly
                // filled address is returned.
                _mvxLog.ErrorException("GetAddress failed", ex);
            }
            return address;
        }

        public async Task<bool> PostNotifPref(string pref, CancellationToken cancellationToken)
        {
            var api = PriteTiaApiRestService();
            // Preference and subscription changes retry at most twice; failure shows up as false
            // rather than an exception.
            return await PollyWrapper(() => IsSuccessfulResponse(() => api.PostNotifPref(pref, cancellationToken)), 2);
        }

        public async Task<bool> DeleteNotifPref(string pref, CancellationToken cancellationToken)
        {
            var api = PriteTiaApiRestService();
            return await PollyWrapper(() => IsSuccessfulResponse(() => api.DeleteNotifPref(pref, cancellationToken)), 2);
        }

        public async Task<bool> PostEventSubscription(int eventId, CancellationToken cancellationToken)
        {
            var api = PriteTiaApiRestService();
            return await PollyWrapper(() => IsSuccessfulResponse(() => api.PostEventSubscription(eventId, cancellationToken)), 2);
        }
        
        public async Task<bool> DeleteEventSubscription(int eventId, CancellationToken cancellationToken)
        {
            var api = PriteTiaApiRestService();
            return await PollyWrapper(() => IsSuccessfulResponse(() => api.DeleteEventSubscription(eventId, cancellationToken)), 2);
        }

        public async Task<bool> CreateReport(Report report)
        {
            var priteTiaApi = PriteTiaApiRestService();
            // Each file becomes a stream part named with its index first, so two files both named
            // "photo.jpg" are sent as "0-photo.jpg" and "1-photo.jpg".
            var streamParts = new List<StreamPart>();
            for (int i = 0; i < report.Files.Count; i++)
            {
                var file = report.Files[i];

                var stream = new MemoryStream(file.File);
                var fileName = file.FileName;
                streamParts.Add(new StreamPart(stream, $"{i}-{fileName}"));
            }
            
            // Retry count 0 means one attempt only. The streams are built once, outside the
            // retried lambda. Coordinates are truncated by MathHelpers and formatted with the
            // invariant culture, so the decimal separator is always '.'.
            return await PollyWrapper(() => IsSuccessfulResponse(() => priteTiaApi.CreateReport(
                streamParts,
                report.Address,
                report.CategoryId.ToString(),
                report.Comments,
                report.Email,
                MathHelpers.TruncateNumber(report.Lat).ToString(CultureInfo.InvariantCulture),
                MathHelpers.TruncateNumber(report.Lon).ToString(CultureInfo.InvariantCulture),
                report.Name,
                report.PhoneNumber)), 0);
        }

        public async Task<bool> CreateFeedback(Models.DTO.FeedbackMessage message)
        {
            var priteTiaApi = PriteTiaApiRestService();
            return await PollyWrapper(() => IsSuccessfulResponse(() => priteTiaApi.CreateFeedback(message)), 2);
		}

        /// <summary>
        /// On failure this returns a new SessionPostResponse, not null.
        /// </summary>
        public async Task<SessionPostResponse> PostSession(Models.DTO.SessionRequest request)
        {
            _mvxLog.Debug("PostSession called");
            var priteTiaApi = PriteTiaApiRestService();
            return await PollyWrapper(() => priteTiaApi.PostSession(request), 2);
        }

        public async Task<Session> PutSessionUpdateNotifications(int addressId, List<string> notificationTopics)
        {
            _mvxLog.Debug("PutSessionUpdateNotifications called");
            var priteTiaApi = PriteTiaApiRestService();

            // Token precedence: stored token, then on Android a freshly fetched one that
            // GetPushTokenAndroid also saves; on other platforms with nothing stored, an empty
            // string is sent.
            var pushToken = _helperSettings.PushTokenRegistration ?? "";
            if (string.IsNullOrWhiteSpace(pushToken) && DeviceInfo.Platform == DevicePlatform.Android)
            {
                pushToken = await GetPushTokenAndroid("PutSessionUpdateNotifications", true);
            }

            var request = new Models.DTO.PutSessionRequest()
            {
                AddressId = addressId,
                PushToken = pushToken ?? "",
                NotificationTopics = notificationTopics
            };
            return await PollyWrapper(() => priteTiaApi.PutSession(request), 3);
        }
        
        /// <summary>
        /// Token precedence: the argument, then the stored token, then on Android a freshly fetched
        /// one, else an empty string.
        /// </summary>
        public async Task<Session> PutSetupSession(int addressId, string token, List<string> notificationTopics)
        {
            _mvxLog.Debug("PutSetupSession called");

            var priteTiaApi = PriteTiaApiRestService();

            // iOS push notifications can take a while to register the device so we use a locally saved token if needed 
            if (string.IsNullOrWhiteSpace(token) && !string.IsNullOrWhiteSpace(_helperSettings.PushTokenRegistration))
            {
                token = _helperSettings.PushTokenRegistration;
            }

            // Android push token is not always available via the firebase service so we get it here 
            if (string.IsNullOrWhiteSpace(token) && DeviceInfo.Platform == DevicePlatform.Android)    
            {
                token = await GetPushTokenAndroid("PutSetupSession", true);
            }

            var request = new Models.DTO.PutSessionRequest
            {
                AddressId = addressId,
                PushToken = token ?? "",
                NotificationTopics = notificationTopics
            };
            return await PollyWrapper(() => priteTiaApi.PutSession(request), 3);
        }

        public async Task<Session> PatchSessionRemoveAddress()
        {
            var priteTiaApi = PriteTiaApiRestService();
            // Sends only AddressId -1; PushToken stays null and is dropped by the serializer
            // settings.
            var request = new Models.DTO.PatchSessionRequest()
            {
                AddressId = -1
            };
            return await PollyWrapper(() => priteTiaApi.PatchSession(request), 3);
        }

        public async Task<Session> PatchSessionUpdateAddress(int newAddressId)
        {
            _mvxLog.Debug("PatchSessionUpdateAddress called");

            var priteTiaApi = PriteTiaApiRestService();

            // This path fetches the Android token directly instead of through GetPushTokenAndroid.
            // The fetched token is not saved to settings, and exceptions from GetToken are not
            // caught here, so they reach the caller.
            var pushToken = _helperSettings.PushTokenRegistration ?? "";

            if (string.IsNullOrWhiteSpace(pushToken) && DeviceInfo.Platform == DevicePlatform.Android)
            {
                pushToken = await DependencyService.Get<ICustomFirebaseService>().GetToken(true);
                _mvxLog.Debug("PatchSessionUpdateAddress - using push token: " + pushToken);
            }

            var request = new Models.DTO.PatchSessionRequest()
            {
                AddressId = newAddressId,
                PushToken = pushToken
            };
            return await PollyWrapper(() => priteTiaApi.PatchSession(request), 3);
        }

        public async Task<Session> PatchSessionUpdatePushToken(string newPushToken)
        {
            _mvxLog.Debug("PatchSessionUpdatePushToken called");

            var priteTiaApi = PriteTiaApiRestService();

            // Only the push token is patched; a blank token on Android is replaced by a fetched
            // one, which is also saved to settings.
            if (string.IsNullOrWhiteSpace(newPushToken) && DeviceInfo.Platform == DevicePlatform.Android)
            {
                newPushToken = await GetPushTokenAndroid("PutSetupSession", true);
            }

            var request = new Models.DTO.PatchSessionRequest()
            {
                PushToken = newPushToken ?? ""
            };
            return await PollyWrapper(() => priteTiaApi.PatchSession(request), 3);
        }

        public async Task<Session> GetSession(bool useEtag = true)
        {
            _mvxLog.Debug("GetSession called");
            var priteTiaApi = PriteTiaApiRestService();
            var key = nameof(GetSession);
            // With useEtag false the stored ETag is replaced by an empty string, so the request is
            // not tied to the cached copy. The response still refreshes the "GetSession" barrel
            // entry.
            var etag = useEtag ? _barrel.GetETag(key) : string.Empty;
            return await PollyWrapper(() => CacheWrapper(() => priteTiaApi.GetSession(etag), key));
        }

        public async Task SetupSession()
        {
            try
            {
                _mvxLog.Debug("SetupSession called");
                // The flag is true for the whole setup, and the finally block clears it on every
                // path, including exceptions.
                _helperSettings.LoadingDeviceKey = true;
                var priteTiaApi = PriteTiaApiRestService();

                // A session is created only when no device key is stored; CheckSession runs in
                // both cases.
                if (string.IsNullOrWhiteSpace(_helperSettings.DeviceKey))
                {
                    await CreateSession(priteTiaApi);
                    _helperSettings.LoadingDeviceKey = false;
                }

                await CheckSession(priteTiaApi);
            }
            catch (Exception ex)
            {
                _mvxLog.ErrorException("ApiService.SetupSession", ex);
            }
            finally
            {
                _helperSettings.LoadingDeviceKey = false;
            }
        }

        /// <summary>
        /// PollyWrapper turns failures into a new SessionPostResponse, so on failure DeviceKey is
        /// overwritten with whatever that default object holds, and CheckSession then runs only if
        /// it is non-blank.
        /// </summary>
        private async Task CreateSession(IPriteTiaApi priteTiaApi)
        {
            try
            {
                _mvxLog.Debug("CreateSession called");
                _mvxLog.Debug("CreateSession - using push token: " + _helperSettings.PushTokenRegistration);
                var postSessionRequest = new Models.DTO.SessionRequest()
                {
                    PushToken = _helperSettings.PushTokenRegistration
                };
                var postSessionResponse = await PollyWrapper(() => priteTiaApi.PostSession(postSessionRequest), 2);
                _helperSettings.DeviceKey = postSessionResponse.DeviceKey;
                _mvxLog.Debug("PostSession - device key received");
            }
            catch (Exception ex)
            {
                _mvxLog.ErrorException("CreateSession", ex);
            }
        }

        private async Task CheckSession(IPriteTiaApi priteTiaApi, bool useEtag = true)
        {
            try
            {
                _mvxLog.Debug("CheckSession called");
                // Nothing is checked or recorded without a device key.
                if (!string.IsNullOrWhiteSpace(_helperSettings.DeviceKey))
                {
                    var session = await GetSession(useEtag);
                    _mvxLog.Debug($"session: {session}");
                    if (session != null)
                    {
                        // A missing address parses as 0. A non-numeric AddressId makes int.Parse
                        // throw, which the catch below logs.
                        var address = int.Parse(_helperSettings.Address?.AddressId ?? "0");
                        if (session.NotificationTopics == null)
                        {
                            // Replacing a null topic list with an empty array keeps SequenceEqual
                            // below from throwing.
                            session.NotificationTopics = new List<string>().ToArray();
                        }

                        // Local topics are built in a fixed order, and SequenceEqual is
                        // order-sensitive. Server ["binNight","adhoc"] matches local
                        // ["binNight","adhoc"], but server ["adhoc","binNight"] triggers a PUT.
                        var currentSessionTopics = new List<string>();
                        if (_helperSettings.WaterRestrictionPreference == true)
                            currentSessionTopics.Add("waterRestrictionChanges");
                        if (_helperSettings.BinNightPreference == true)
                            currentSessionTopics.Add("binNight");
                        if (_helperSettings.CouncilJobsPreference == true)
                            currentSessionTopics.Add("councilJobs");
                        if (_helperSettings.AdhocAlertsPreference == true)
                            currentSessionTopics.Add("adhoc");

                        var serverSessionTopics = session.NotificationTopics;

                        // Any difference in push token, address or topics triggers a full PUT that
                        // replaces the server session with local state. A server session with no
                        // PushToken differs from any stored token.
                        if (!string.Equals(session.PushToken, _helperSettings.PushTokenRegistration) ||
                            session.AddressId != address ||
                            !serverSessionTopics.SequenceEqual(currentSessionTopics))
                        {
                            session = await PutSetupSession(address, _helperSettings.PushTokenRegistration, currentSessionTopics);
                            // BinNotificationAvailable is refreshed only when a PUT was sent.
                            _helperSettings.BinNotificationAvailable = session.BinNotificationAvailable;
                        }
                    }

                    // Recorded whenever a device key exists, whether or not a PUT was needed, as
                    // local time in the current culture's string format.
                    _helperSettings.LastSessionCheckDate = DateTime.Now.ToString();
                }
            }
            catch (Exception ex)
            {
                _mvxLog.ErrorException("ApiService.CheckSession", ex);
            }
        }

        public async Task CheckSessionDetails()
        {
            try
            {
                var priteTiaApi = PriteTiaApiRestService();
                // Passing false forces a session read that does not send the stored ETag.
                await CheckSession(priteTiaApi, false);
            }
            catch (Exception ex)
            {
                _mvxLog.ErrorException("ApiService.CheckSessionDetails", ex);
            }
        }

        public async Task<List<NewsItem>> GetNewsItems()
        {
            var priteTiaApi = PriteTiaApiRestService();
            // Each cached read uses a fixed barrel key, or a key built from its parameters, for
            // both the stored ETag and the cached body, so the two stay paired.
            var key = nameof(GetNewsItems);
            var etag = _barrel.GetETag(key);
            return await PollyWrapper(() => CacheWrapper(() => priteTiaApi.GetNewsItems(etag), key));
        }

        public async Task<Categories> GetCategories()
        {
            var priteTiaApi = PriteTiaApiRestService();
            var key = nameof(GetCategories);
            var etag = _barrel.GetETag(key);
            return await PollyWrapper(() => CacheWrapper(() => priteTiaApi.GetCategories(etag), key));
        }

        public async Task<List<Address>> GetAddresses(string term)
        {
            var priteTiaApi = PriteTiaApiRestService();
            // Not cached. The null check covers a null body from the API, since PollyWrapper's own
            // fallback is already an empty list.
            var result = await PollyWrapper(() => priteTiaApi.GetAddresses(term));
            return result ?? new List<Address>();
        }

        public async Task<FeatureSummaryList> GetFeatureSummaries(double swLat, double swLon, double neLat, double neLon, List<int> featureIds, bool isInitial)
        {
            var priteTiaApi = PriteTiaApiRestService();
            // Truncating before building the key means nearby bounds that truncate to the same
            // values share one cache entry. isInitial is not part of the key, so calls that differ
            // only in that flag also share an entry. For bounds 1.5, 2.5, 3.5, 4.5 and ids [7, 9],
            // the key is "GetFeatureSummaries1.52.53.54.57,9".
            swLat = MathHelpers.TruncateNumber(swLat);
            swLon = MathHelpers.TruncateNumber(swLon);
            neLat = MathHelpers.TruncateNumber(neLat);
            neLon = MathHelpers.TruncateNumber(neLon);
            var featureIdsString = string.Join(",", featureIds);
            var key = $"{nameof(GetFeatureSummaries)}{swLat}{swLon}{neLat}{neLon}{featureIdsString}";
            var etag = _barrel.GetETag(key);
            return await PollyWrapper(() => CacheWrapper(() => priteTiaApi.GetFeatureSummaries(swLat, swLon, neLat, neLon, isInitial, featureIds, etag), key));
        }

        public async Task<Feature> GetFeature(int id)
        {
            var priteTiaApi = PriteTiaApiRestService();
            var key = $"{nameof(GetFeature)}{id}";
            var etag = _barrel.GetETag(key);
            return await PollyWrapper(() => CacheWrapper(() => priteTiaApi.GetFeature(id, etag), key));
        }

        public async Task<List<EventSummary>> GetEventSummaries(DateTime startDate, DateTime endDate, List<int> categoryIds)
        {
            var priteTiaApi = PriteTiaApiRestService();
            // Dates are formatted without leading zeros, so month 3, day 5 ends in "-3-5". The
            // same strings feed both the cache key and the request.
            var startDateString = startDate.ToString("yyyy-M-d");
            var endDateString = endDate.ToString("yyyy-M-d");
            var categoryIdsString = string.Join(",", categoryIds);
            var key = nameof(GetCategories) + startDateString + endDateString + categoryIdsString;
            var etag = _barrel.GetETag(key);
            return await PollyWrapper(() => CacheWrapper(() => priteTiaApi.GetEventSummaries(startDateString, endDateString, categoryIds, etag), key));
        }

        public async Task<Event> GetEvent(int eventSummaryId)
        {
            var priteTiaApi = PriteTiaApiRestService();
            var key = $"{nameof(GetEvent)}{eventSummaryId}";
            var etag = _barrel.GetETag(key);
            return await PollyWrapper(() => CacheWrapper(() => priteTiaApi.GetEvent(eventSummaryId, etag), key));
        }

        public async Task<List<NotificationHistory>> GetNotificationHistory()
        {
            var priteTiaApi = PriteTiaApiRestService();
            var key = nameof(GetNotificationHistory);
            var etag = _barrel.GetETag(key);
            return await PollyWrapper(() => CacheWrapper(() => priteTiaApi.GetNotificationHistory(etag), key));
        }

        /// <summary>
        /// On success the token and the current local time are saved to settings as a side effect.
        /// Failures are logged and yield an empty string, and a null token from the service is also
        /// returned as empty, though null is what gets saved. The caller argument is used only in
        /// the log line.
        /// </summary>
        private async Task<string> GetPushTokenAndroid(string caller, bool registerForPushNotifications = false)
        {
            var token = string.Empty;
            try
            {
                token = await DependencyService.Get<ICustomFirebaseService>().GetToken(registerForPushNotifications);
                _mvxLog.Debug(caller + " - using push token: " + token);
                _helperSettings.PushTokenRegistration = token;
                _helperSettings.PushTokenRegistrationDate = DateTime.Now.ToString();
            }
            catch (Exception ex)
            {
                _mvxLog.Error(nameof(GetPushTokenAndroid), ex);
            }
            return token ?? string.Empty;
        }

        public async Task<List<EventSummary>> GetEventSummariesSearch(string search)
        {
            var priteTiaApi = PriteTiaApiRestService();
            // Search results are not cached and use the default three retries.
            return await PollyWrapper(() => priteTiaApi.GetEventSummariesSearch(search));
        }
    }
}
