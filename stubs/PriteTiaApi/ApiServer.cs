// Stands in for the council's API (the app's IPriteTiaApi) and Google's Places/Geocoding web API (IGoogleApi, under
// /maps/api): an ASP.NET Core minimal API on 127.0.0.1 answering from seed.json and from what the app posts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;

namespace PriteTiaApi
{
    /// <summary>Starts and stops the stand-in server; one shared <see cref="ApiState"/> for every port.</summary>
    public static class ApiServer
    {
        public const int DefaultPort = 5080;
        public static readonly string[] AppKeys = { "stub-android-app-key", "stub-ios-app-key" };
        static readonly Dictionary<int, WebApplication> _servers = new();
        static readonly Dictionary<string, byte[]> _images = new();

        /// <summary>Writes each request line to the console (the start command turns it on).</summary>
        public static bool LogToConsole { get; set; }

        /// <summary>The Cache-Control header of a cached answer; null sends none.</summary>
        public static string CacheControl { get; set; } = "private, max-age=60";

        internal static readonly JsonSerializerOptions Council = new(JsonSerializerDefaults.Web)
        {
            DefaultIgnoreCondition = JsonIgnoreCondition.Never,
            IncludeFields = true,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            Converters = { new JsonStringEnumConverter() }
        };
        internal static readonly JsonSerializerOptions Google = new(Council) { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower };
        internal static readonly JsonSerializerOptions Indented = new(Council) { WriteIndented = true };

        public static string BaseUrl(int port = DefaultPort) => $"http://127.0.0.1:{port}";

        /// <summary>
        /// Starts the server on 127.0.0.1:<paramref name="port"/> (or returns the one already running in this process there).
        /// The first start loads the seed and the state: from <paramref name="stateFile"/> when given and present, otherwise
        /// fresh, flushed to the given file or to %TEMP%/PriteTiaApi/state-{port}.json.
        /// </summary>
        public static async Task<WebApplication> StartAsync(int port = DefaultPort, string stateFile = null)
        {
            lock (_servers)
            {
                if (_servers.TryGetValue(port, out var running))
                {
                    return running;
                }
                if (_servers.Count == 0)
                {
                    Store.Load();
                    ApiState.Open(stateFile ?? Path.Combine(Path.GetTempPath(), "PriteTiaApi", $"state-{port}.json"), stateFile != null);
                }
            }
            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions
            {
                ApplicationName = typeof(ApiServer).Assembly.GetName().Name,
                EnvironmentName = "Production",
                ContentRootPath = AppContext.BaseDirectory
            });
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(BaseUrl(port));
            var app = builder.Build();
            Map(app);
            await app.StartAsync();
            lock (_servers)
            {
                _servers[port] = app;
            }
            return app;
        }

        public static async Task StopAsync(int port = DefaultPort)
        {
            WebApplication app;
            lock (_servers)
            {
                if (!_servers.Remove(port, out app))
                {
                    return;
                }
            }
            await app.StopAsync();
            await app.DisposeAsync();
        }

        /// <summary>True when this stand-in answers on the port (in this process or another).</summary>
        public static bool IsRunning(int port = DefaultPort)
        {
            try
            {
                using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(2) };
                return client.GetAsync(BaseUrl(port) + "/_stub/ping").GetAwaiter().GetResult().IsSuccessStatusCode;
            }
            catch (Exception)
            {
                return false;
            }
        }

        static void Map(WebApplication app)
        {
            app.Use(Gate);
            app.MapGet("/_stub/ping", c => Send(c, new { service = "PriteTiaApi" }));
            app.MapGet("/_stub/state", c =>
            {
                lock (ApiState.Sync)
                {
                    return Send(c, new { sessions = ApiState.Sessions.Values.ToList(), reports = ApiState.Reports.ToList(), feedback = ApiState.Feedback.ToList() });
                }
            });
            app.MapPost("/_stub/reset", c =>
            {
                ApiState.Reset();
                return Send(c, new { reset = true });
            });
            app.MapGet("/images/{name}", Png);

            app.MapPost("/session", PostSession);
            app.MapGet("/session", c => Send(c, Store.SessionBody(Session(c)), true));
            app.MapPut("/session", UpdateSession);
            app.MapPatch("/session", UpdateSession);
            app.MapPost("/notification-subscription/{pref}", c => Topic(c, true));
            app.MapDelete("/notification-subscription/{pref}", c => Topic(c, false));
            app.MapPost("/event-subscription/{id}", c => EventSubscription(c, true));
            app.MapDelete("/event-subscription/{id}", c => EventSubscription(c, false));
            app.MapPost("/report-problem", Report);
            app.MapPost("/feedback", Feedback);

            app.MapGet("/news", c => Send(c, Store.News(Base(c)), true));
            app.MapGet("/categories", c => Send(c, Store.Seed.Categories, true));
            app.MapGet("/address-lookup", c => Send(c, Store.LookupAddresses(c.Request.Query["search"])));
            app.MapGet("/feature-summaries", c =>
            {
                var q = c.Request.Query;
                double D(string k, double fallback) => double.TryParse(q[k], NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : fallback;
                Log($"feature-summaries isInitial={q["isInitial"]}");
                return Send(c, Store.FeatureSummaries(D("swlat", -90), D("swlon", -180), D("nelat", 90), D("nelon", 180), Ints(q["categoryId"])), true);
            });
            app.MapGet("/feature/{id:int}", c => SendOrNotFound(c, Store.Feature(Id(c), Base(c)), "feature not found"));
            app.MapGet("/event-summaries", c =>
            {
                var q = c.Request.Query;
                return Send(c, Store.EventSummaries(Date(q["startDate"], DateTime.MinValue), Date(q["endDate"], DateTime.MaxValue.Date), Ints(q["categoryId"]), Base(c)), true);
            });
            app.MapGet("/event-summaries/search", c => Send(c, Store.SearchEvents(c.Request.Query["search"], Base(c))));
            app.MapGet("/event/{id:int}", c => SendOrNotFound(c, Store.Event(Id(c), Base(c)), "event not found"));
            app.MapGet("/notificationhistory", c => Send(c, Store.NotificationHistory(), true));

            app.MapGet("/maps/api/place/autocomplete/json", c =>
            {
                var predictions = Store.Predictions(c.Request.Query["input"]);
                var status = Denied(c) ?? (predictions.Count > 0 ? "OK" : "ZERO_RESULTS");
                return SendGoogle(c, new { Predictions = status == "REQUEST_DENIED" ? new List<object>() : predictions, Status = status });
            });
            app.MapGet("/maps/api/place/details/json", c =>
            {
                var q = c.Request.Query;
                var result = Store.Place(StringValues.IsNullOrEmpty(q["placeid"]) ? q["place_id"] : q["placeid"]);
                var status = Denied(c) ?? (result != null ? "OK" : "NOT_FOUND");
                return SendGoogle(c, new { Result = status == "OK" ? result : null, Status = status });
            });
            app.MapGet("/maps/api/geocode/json", c =>
            {
                var parts = c.Request.Query["latlng"].ToString().Split(',');
                double lat = 0, lng = 0;
                var valid = parts.Length == 2 && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out lat)
                    && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out lng);
                // Google's geocoder returns a list of matches, from the most to the least
                // specific; this stub returns at most one, the nearest known place.
                var result = valid ? Store.Nearest(lat, lng) : null;
                var status = Denied(c) ?? (!valid ? "INVALID_REQUEST" : result != null ? "OK" : "ZERO_RESULTS");
                return SendGoogle(c, new { Results = status == "OK" ? new List<object> { result } : new List<object>(), Status = status });
            });
        }

        static void Log(string line)
        {
            if (LogToConsole)
            {
                Console.WriteLine(line);
            }
        }

        /// <summary>Logs every request; council routes need a known app key, and session/subscription routes a device key.</summary>
        static async Task Gate(HttpContext c, RequestDelegate next)
        {
            var h = c.Request.Headers;
            var path = c.Request.Path.Value ?? "";
            var entry = new RequestLogEntry
            {
                Time = DateTime.Now, Method = c.Request.Method, Path = path + c.Request.QueryString, AppKey = h["X-App-Key"], DeviceKey = h["X-Device-Key"],
                ApiVersion = h["X-Api-Version"], IfNoneMatch = h.IfNoneMatch
            };
            try
            {
                var council = !path.StartsWith("/maps/") && !path.StartsWith("/_stub/") && !path.StartsWith("/images/");
                var needsDevice = (path == "/session" && c.Request.Method != "POST") || path.StartsWith("/notification-subscription/") || path.StartsWith("/event-subscription/");
                if (council && !AppKeys.Contains(entry.AppKey))
                {
                    await Send(c, new { message = "invalid app key" }, status: 403);
                }
                else if (council && needsDevice && string.IsNullOrEmpty(entry.DeviceKey))
                {
                    await Send(c, new { message = "device key required" }, status: 403);
                }
                else
                {
                    await next(c);
                }
            }
            finally
            {
                entry.Status = c.Response.StatusCode;
                lock (ApiState.Sync)
                {
                    ApiState.RequestLog.Add(entry);
                }
                Log(entry.ToString());
            }
        }

        static string Base(HttpContext c) => $"{c.Request.Scheme}://{c.Request.Host}";

        static int Id(HttpContext c) => int.Parse((string)c.Request.RouteValues["id"], CultureInfo.InvariantCulture);

        static HashSet<int> Ints(StringValues values) =>
            values.Select(v => int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : (int?)null).Where(i => i != null).Select(i => i.Value).ToHashSet();

        static DateTime Date(string value, DateTime fallback) =>
            DateTime.TryParseExact(value, new[] { "yyyy-M-d", "yyyy-M-dTHH:mm:ss", "yyyy-M-d HH:mm" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)
            || DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out d) ? d : fallback;

        /// <summary>
        /// Only the presence of a key is checked here; Google also answers REQUEST_DENIED to a key
        /// that is not valid or not enabled for the API.
        /// </summary>
        static string Denied(HttpContext c) => StringValues.IsNullOrEmpty(c.Request.Query["key"]) ? "REQUEST_DENIED" : null;

        /// <summary>Writes JSON; a cached (★) answer carries a quoted ETag of its body and <see cref="CacheControl"/>, and is 304 when If-None-Match matches.</summary>
        static async Task Send(HttpContext c, object body, bool cached = false, int status = 200, JsonSerializerOptions options = null)
        {
            var bytes = JsonSerializer.SerializeToUtf8Bytes(body, options ?? Council);
            if (cached && status == 200)
            {
                var tag = "\"" + Convert.ToHexString(SHA256.HashData(bytes), 0, 10).ToLowerInvariant() + "\"";
                c.Response.Headers.ETag = tag;
                if (CacheControl != null)
                {
                    c.Response.Headers.CacheControl = CacheControl;
                }
                var sent = c.Request.Headers.IfNoneMatch.SelectMany(v => v.Split(',')).Select(v => v.Trim());
                if (sent.Any(v => v == "*" || v == tag || v == "W/" + tag))
                {
                    c.Response.StatusCode = 304;
                    return;
                }
            }
            c.Response.StatusCode = status;
            c.Response.ContentType = "application/json; charset=utf-8";
            await c.Response.Body.WriteAsync(bytes);
        }

        static Task SendOrNotFound(HttpContext c, object body, string message) =>
            body == null ? Send(c, new { message }, status: 404) : Send(c, body, true);

        static Task SendGoogle(HttpContext c, object body) => Send(c, body, options: Google);

        static string DeviceKey(HttpContext c) => c.Request.Headers["X-Device-Key"];

        static DeviceSession Session(HttpContext c) => ApiState.GetOrCreateSession(DeviceKey(c));

        class SessionRequest
        {
            public int? AddressId;
            public string Platform, PushToken;
            public List<string> NotificationTopics;
        }

        static async Task PostSession(HttpContext c)
        {
            var request = await c.Request.ReadFromJsonAsync<SessionRequest>(Council) ?? new SessionRequest();
            var key = Guid.NewGuid().ToString("N");
            lock (ApiState.Sync)
            {
                var session = ApiState.GetOrCreateSession(key, request.Platform);
                session.PushToken = request.PushToken ?? "";
                session.ApiVersion = c.Request.Headers["X-Api-Version"];
                ApiState.Save();
            }
            await Send(c, new { deviceKey = key }, status: 201);
        }

        /// <summary>PUT and PATCH: applies the fields present; an address id of 0 or less clears the address.</summary>
        static async Task UpdateSession(HttpContext c)
        {
            var request = await c.Request.ReadFromJsonAsync<SessionRequest>(Council) ?? new SessionRequest();
            if (request.AddressId > 0 && Store.Address(request.AddressId.Value) == null)
            {
                await Send(c, new { message = "unknown address" }, status: 404);
                return;
            }
            object body;
            lock (ApiState.Sync)
            {
                var session = Session(c);
                if (request.AddressId != null)
                {
                    session.AddressId = Math.Max(request.AddressId.Value, 0);
                }
                session.PushToken = request.PushToken ?? session.PushToken;
                session.NotificationTopics = request.NotificationTopics ?? session.NotificationTopics;
                Store.Normalize(session);
                session.Updated = DateTime.Now;
                ApiState.Save();
                body = Store.SessionBody(session);
            }
            await Send(c, body);
        }

        static Task Topic(HttpContext c, bool add)
        {
            var topic = (string)c.Request.RouteValues["pref"];
            if (!Store.Topics.Contains(topic))
            {
                return Send(c, new { message = "unknown topic" }, status: 404);
            }
            lock (ApiState.Sync)
            {
                var session = Session(c);
                session.NotificationTopics.Remove(topic);
                if (add)
                {
                    session.NotificationTopics.Add(topic);
                }
                Store.Normalize(session);
                session.Updated = DateTime.Now;
                ApiState.Save();
            }
            c.Response.StatusCode = 204;
            return Task.CompletedTask;
        }

        /// <summary>The route's id is an occurrence id; the session keeps [summaryId, occurrenceId].</summary>
        static Task EventSubscription(HttpContext c, bool add)
        {
            var pair = int.TryParse((string)c.Request.RouteValues["id"], out var id) ? Store.Occurrence(id) : null;
            if (pair == null)
            {
                return Send(c, new { message = "unknown event occurrence" }, status: 404);
            }
            lock (ApiState.Sync)
            {
                var session = Session(c);
                session.EventOccurrenceSubscriptions.RemoveAll(p => p[1] == id);
                if (add)
                {
                    session.EventOccurrenceSubscriptions.Add(pair);
                }
                session.Updated = DateTime.Now;
                ApiState.Save();
            }
            c.Response.StatusCode = 204;
            return Task.CompletedTask;
        }

        /// <summary>Keeps the report's fields and saves its files beside the state file.</summary>
        static async Task Report(HttpContext c)
        {
            if (!c.Request.HasFormContentType)
            {
                await Send(c, new { message = "multipart form expected" }, status: 400);
                return;
            }
            var form = await c.Request.ReadFormAsync();
            string F(string name) => form.TryGetValue(name, out var v) ? v.ToString() : null;
            double? Number(string name) => double.TryParse(F(name), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : null;
            if (!int.TryParse(F("categoryId"), out var category) || !Store.CategoryIds("reportAProblem").Contains(category))
            {
                await Send(c, new { message = "unknown categoryId" }, status: 400);
                return;
            }
            var report = new ProblemReport
            {
                DeviceKey = DeviceKey(c), Received = DateTime.Now, Address = F("address"), CategoryText = F("categoryId"), CategoryId = category,
                Comments = F("comments"), Email = F("email"), LatText = F("lat"), LonText = F("lon"), Lat = Number("lat"), Lon = Number("lon"),
                Name = F("name"), PhoneNumber = F("phoneNumber")
            };
            foreach (var file in form.Files)
            {
                using var memory = new MemoryStream();
                await file.CopyToAsync(memory);
                report.Files.Add(new ReportFile { FileName = file.FileName, Length = memory.Length, Content = memory.ToArray() });
            }
            lock (ApiState.Sync)
            {
                report.Id = ApiState.Reports.Count == 0 ? 1 : ApiState.Reports.Max(r => r.Id) + 1;
                report.Reference = $"RPT-{report.Id:00000}";
                var folder = ApiState.FilesFolder(report.Id);
                Directory.CreateDirectory(folder);
                foreach (var file in report.Files)
                {
                    file.Path = Path.Combine(folder, Path.GetFileName(file.FileName ?? "file"));
                    File.WriteAllBytes(file.Path, file.Content);
                }
                ApiState.Reports.Add(report);
                ApiState.Save();
            }
            await Send(c, new { id = report.Id, reference = report.Reference }, status: 201);
        }

        static async Task Feedback(HttpContext c)
        {
            var feedback = await c.Request.ReadFromJsonAsync<FeedbackRecord>(Council) ?? new FeedbackRecord();
            feedback.DeviceKey = DeviceKey(c);
            feedback.Received = DateTime.Now;
            lock (ApiState.Sync)
            {
                feedback.Id = ApiState.Feedback.Count + 1;
                ApiState.Feedback.Add(feedback);
                ApiState.Save();
            }
            await Send(c, new { id = feedback.Id }, status: 201);
        }

        /// <summary>Any image name: a plain 800×600 PNG (800×450 when the name says "wide"), coloured from the name.</summary>
        static async Task Png(HttpContext c)
        {
            var name = (string)c.Request.RouteValues["name"];
            byte[] png;
            lock (_images)
            {
                if (!_images.TryGetValue(name, out png))
                {
                    var hash = SHA256.HashData(Encoding.UTF8.GetBytes(name));
                    _images[name] = png = MakePng(800, name.Contains("wide") ? 450 : 600, hash[0], hash[1], hash[2]);
                }
            }
            c.Response.ContentType = "image/png";
            c.Response.Headers.CacheControl = "public, max-age=3600";
            await c.Response.Body.WriteAsync(png);
        }

        static byte[] MakePng(int width, int height, byte r, byte g, byte b)
        {
            var stride = width * 3 + 1;
            var raw = new byte[height * stride];
            for (var i = 0; i < raw.Length; i++)
            {
                var x = i % stride;
                raw[i] = x == 0 ? (byte)0 : (x % 3) switch { 1 => r, 2 => g, _ => b };
            }
            using var output = new MemoryStream();
            output.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new byte[13];
            BitConverter.GetBytes(width).Reverse().ToArray().CopyTo(header, 0);
            BitConverter.GetBytes(height).Reverse().ToArray().CopyTo(header, 4);
            header[8] = 8;
            header[9] = 2;
            Chunk(output, "IHDR", header);
            using (var data = new MemoryStream())
            {
                using (var zlib = new ZLibStream(data, CompressionLevel.Optimal, true))
                {
                    zlib.Write(raw);
                }
                Chunk(output, "IDAT", data.ToArray());
            }
            Chunk(output, "IEND", Array.Empty<byte>());
            return output.ToArray();
        }

        static void Chunk(Stream output, string type, byte[] data)
        {
            var body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            var crc = 0xFFFFFFFFu;
            foreach (var value in body)
            {
                crc ^= value;
                for (var k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
                }
            }
            output.Write(BitConverter.GetBytes(data.Length).Reverse().ToArray());
            output.Write(body);
            output.Write(BitConverter.GetBytes(~crc).Reverse().ToArray());
        }
    }
}
