// Stands in for the council's API and Google's Places/Geocoding web API: the seed data (seed.json), the state the app
// posts (sessions, subscriptions, reports and their files, feedback) and the answers computed from both.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace PriteTiaApi
{
    public class SeedAddress
    {
        public string AddressId, Number, Street, Suburb, Postcode, PlaceId, Name;
        public double Lat, Lon;
        public bool BinNotificationAvailable;
        public SeedBins Bins;
        public string StreetAddress => string.IsNullOrEmpty(Number) ? Street : Number + " " + Street;
        public string Formatted => $"{StreetAddress}, {Suburb} QLD {Postcode}, Australia";
        public string Description => string.IsNullOrEmpty(Name) ? Formatted : Name + ", " + Formatted;
    }

    public class SeedBins
    {
        public string Weekday;
        public bool RecyclingEvenWeeks;
    }

    public class Image
    {
        public string ImageUrl, AltText;
        public int ImageWidth, ImageHeight;
    }

    public class Link
    {
        public string Title, Url, Type;
    }

    public class Telemetry
    {
        public string GroupHeader, Label, Unit;
        public decimal Value;
        public double HoursAgo;
    }

    public class Water
    {
        public string RestrictionLevel, SprinklerDays, WaterActionDescription;
        public int BinTypeId;
        public List<Telemetry> Telemetry = new();
        public List<Link> ExternalLinks = new();
    }

    public class FeatureAddress
    {
        public string Address, Suburb;
        public int Postcode;
    }

    public class FeatureProps
    {
        public int Id, SeqNo;
        public string Name, Description, BusinessHours, Phone;
        public List<int> Categories = new();
        public bool WheelchairAccess;
        public FeatureAddress Address;
        public List<Link> ExternalLinks = new();
        public List<Image> Images = new();
    }

    public class SeedFeature
    {
        public JsonElement Geometry;
        public FeatureProps Properties;
        [JsonIgnore] public double[] Box;
    }

    public class SeedOccurrence
    {
        public int Id, DayOffset;
        public int? EndDayOffset;
        public string Start, End;
        [JsonIgnore] public DateTime StartAt, EndAt;
    }

    public class SeedEvent
    {
        public int Id;
        public string Name, Address, Phone, ShareUrl, ShareUrlLabel, EventDescription;
        public bool Featured;
        public List<int> Categories = new();
        public Image CoverImage;
        public List<SeedOccurrence> Occurrences = new();
    }

    public class SeedNews
    {
        public string Id, Headline, Content, ShareUrl;
        public int DayOffset;
        public Image CoverImage;
    }

    /// <summary>A notification history item; seeded ones give HoursAgo, tests may add their own with SentDateTime.</summary>
    public class Notification
    {
        public string MessageTitle, MessageBody, MessageUrl;
        public double HoursAgo;
        public DateTime SentDateTime;
        public bool IsExpired;
    }

    public class Seed
    {
        public List<SeedAddress> Addresses = new();
        public List<SeedAddress> Landmarks = new();
        public JsonElement Home;
        public Water Water;
        public JsonElement Categories;
        public List<SeedFeature> Features = new();
        public List<SeedEvent> Events = new();
        public List<SeedNews> News = new();
        public List<Notification> Notifications = new();
    }

    /// <summary>A device's session: its address, push token, topics and event occurrence subscriptions.</summary>
    public class DeviceSession
    {
        public string DeviceKey, Platform, PushToken = "", ApiVersion;
        public int AddressId;
        public List<string> NotificationTopics = new();
        public List<int[]> EventOccurrenceSubscriptions = new();
        public DateTime Created, Updated;
    }

    public class ReportFile
    {
        public string FileName, Path;
        public long Length;
        [JsonIgnore] public byte[] Content;
    }

    /// <summary>A posted problem report with every form field as sent (null when the part was omitted).</summary>
    public class ProblemReport
    {
        public int Id;
        public string Reference, DeviceKey, Address, CategoryText, Comments, Email, LatText, LonText, Name, PhoneNumber;
        public int CategoryId;
        public double? Lat, Lon;
        public DateTime Received;
        public List<ReportFile> Files = new();
    }

    public class FeedbackRecord
    {
        public int Id;
        public string Email, Message, DeviceKey;
        public DateTime Received;
    }

    public class RequestLogEntry
    {
        public DateTime Time;
        public string Method, Path, AppKey, DeviceKey, ApiVersion, IfNoneMatch;
        public int Status;
        public override string ToString() =>
            $"{Time:HH:mm:ss.fff} {Method} {Path} app={AppKey} device={DeviceKey} version={ApiVersion} if-none-match={IfNoneMatch} -> {Status}";
    }

    /// <summary>
    /// What the app has posted, readable in-process by tests (lock <see cref="Sync"/> while reading); flushed to
    /// <see cref="StateFile"/> after each change.
    /// </summary>
    public static class ApiState
    {
        public static readonly object Sync = new object();
        public static string StateFile { get; private set; }
        public static Dictionary<string, DeviceSession> Sessions { get; } = new();
        public static List<ProblemReport> Reports { get; } = new();
        public static List<FeedbackRecord> Feedback { get; } = new();
        public static List<Notification> Notifications { get; } = new();
        public static List<RequestLogEntry> RequestLog { get; } = new();

        /// <summary>Folder the files of report <paramref name="id"/> are saved in.</summary>
        public static string FilesFolder(int id) => Path.Combine(Path.ChangeExtension(StateFile, null) + "-files", id.ToString());

        class Data
        {
            public List<DeviceSession> Sessions = new();
            public List<ProblemReport> Reports = new();
            public List<FeedbackRecord> Feedback = new();
        }

        /// <summary>Uses <paramref name="file"/>; loads it when <paramref name="load"/> and it exists, else starts afresh.</summary>
        internal static void Open(string file, bool load)
        {
            lock (Sync)
            {
                StateFile = Path.GetFullPath(file);
                Directory.CreateDirectory(Path.GetDirectoryName(StateFile));
                if (load && File.Exists(StateFile))
                {
                    var data = JsonSerializer.Deserialize<Data>(File.ReadAllText(StateFile), ApiServer.Council);
                    Clear();
                    foreach (var s in data.Sessions)
                    {
                        Sessions[s.DeviceKey] = s;
                    }
                    Reports.AddRange(data.Reports);
                    Feedback.AddRange(data.Feedback);
                    Notifications.AddRange(Store.SeedNotifications());
                    return;
                }
                Reset();
            }
        }

        static void Clear()
        {
            Sessions.Clear();
            Reports.Clear();
            Feedback.Clear();
            Notifications.Clear();
            RequestLog.Clear();
        }

        /// <summary>Forgets everything posted (and the saved report files) and restores the seeded notifications.</summary>
        public static void Reset()
        {
            lock (Sync)
            {
                Clear();
                Notifications.AddRange(Store.SeedNotifications());
                var files = Path.ChangeExtension(StateFile, null) + "-files";
                if (Directory.Exists(files))
                {
                    Directory.Delete(files, true);
                }
                Save();
            }
        }

        /// <summary>Writes sessions, reports and feedback to the state file (notifications always start from the seed).</summary>
        public static void Save()
        {
            lock (Sync)
            {
                var data = new Data { Sessions = Sessions.Values.ToList(), Reports = Reports, Feedback = Feedback };
                var temp = StateFile + ".tmp";
                File.WriteAllText(temp, JsonSerializer.Serialize(data, ApiServer.Indented));
                File.Move(temp, StateFile, true);
            }
        }

        /// <summary>Finds the session of a device key, creating a blank one for a key never seen.</summary>
        public static DeviceSession GetOrCreateSession(string deviceKey, string platform = null)
        {
            lock (Sync)
            {
                if (!Sessions.TryGetValue(deviceKey, out var session))
                {
                    session = new DeviceSession { DeviceKey = deviceKey, Platform = platform, Created = DateTime.Now, Updated = DateTime.Now };
                    Sessions[deviceKey] = session;
                    Save();
                }
                return session;
            }
        }
    }

    /// <summary>The seed with its relative dates resolved, and the answers computed from it.</summary>
    public static class Store
    {
        public static readonly string[] Topics = { "waterRestrictionChanges", "binNight", "councilJobs", "adhoc" };
        public static Seed Seed { get; private set; }
        /// <summary>Today (STUB_TODAY=yyyy-MM-dd overrides it) and now, fixed when the seed is loaded.</summary>
        public static DateTime Today { get; private set; }
        public static DateTime Now { get; private set; }

        internal static void Load()
        {
            var stub = Environment.GetEnvironmentVariable("STUB_TODAY");
            Today = DateTime.SpecifyKind(stub != null ? DateTime.ParseExact(stub, "yyyy-MM-dd", CultureInfo.InvariantCulture) : DateTime.Today, DateTimeKind.Unspecified);
            Now = stub != null ? Today.AddHours(12) : Today.AddMinutes((int)DateTime.Now.TimeOfDay.TotalMinutes);
            var file = Path.Combine(Path.GetDirectoryName(typeof(Store).Assembly.Location) ?? AppContext.BaseDirectory, "seed.json");
            using var stream = File.Exists(file) ? File.OpenRead(file) : typeof(Store).Assembly.GetManifestResourceStream("PriteTiaApi.seed.json");
            var seed = JsonSerializer.Deserialize<Seed>(stream, ApiServer.Council);
            foreach (var f in seed.Features)
            {
                var points = Points(f.Geometry).ToList();
                f.Box = new[] { points.Min(p => p.Lat), points.Min(p => p.Lon), points.Max(p => p.Lat), points.Max(p => p.Lon) };
            }
            foreach (var o in seed.Events.SelectMany(e => e.Occurrences))
            {
                o.StartAt = Today.AddDays(o.DayOffset) + TimeSpan.Parse(o.Start, CultureInfo.InvariantCulture);
                o.EndAt = o.End == null ? o.StartAt : Today.AddDays(o.EndDayOffset ?? o.DayOffset) + TimeSpan.Parse(o.End, CultureInfo.InvariantCulture);
            }
            Seed = seed;
        }

        /// <summary>The [lon, lat] pairs of a GeoJSON geometry, GeometryCollections included.</summary>
        static IEnumerable<(double Lat, double Lon)> Points(JsonElement geometry)
        {
            if (geometry.TryGetProperty("coordinates", out var c))
            {
                foreach (var p in Pairs(c))
                {
                    yield return p;
                }
            }
            if (geometry.TryGetProperty("geometries", out var g) && g.ValueKind == JsonValueKind.Array)
            {
                foreach (var p in g.EnumerateArray().SelectMany(Points))
                {
                    yield return p;
                }
            }
        }

        static IEnumerable<(double Lat, double Lon)> Pairs(JsonElement a)
        {
            if (a.ValueKind != JsonValueKind.Array)
            {
                return Enumerable.Empty<(double, double)>();
            }
            if (a.GetArrayLength() >= 2 && a[0].ValueKind == JsonValueKind.Number)
            {
                return new[] { (a[1].GetDouble(), a[0].GetDouble()) };
            }
            return a.EnumerateArray().SelectMany(Pairs);
        }

        internal static List<Notification> SeedNotifications() => Seed.Notifications.Select(n => new Notification
        {
            MessageTitle = n.MessageTitle, MessageBody = n.MessageBody, MessageUrl = n.MessageUrl, IsExpired = n.IsExpired,
            HoursAgo = n.HoursAgo, SentDateTime = Now.AddHours(-n.HoursAgo)
        }).ToList();

        public static SeedAddress Address(int id) => Seed.Addresses.FirstOrDefault(a => a.AddressId == id.ToString(CultureInfo.InvariantCulture));

        public static IEnumerable<int> CategoryIds(string list) =>
            Seed.Categories.TryGetProperty(list, out var items) ? items.EnumerateArray().Select(i => i.GetProperty("id").GetInt32()) : Enumerable.Empty<int>();

        static string Abs(string url, string baseUrl) => url != null && url.StartsWith("/") ? baseUrl + url : url;

        static object Img(Image i, string baseUrl) => i == null ? null : new { imageUrl = Abs(i.ImageUrl, baseUrl), altText = i.AltText, imageWidth = i.ImageWidth, imageHeight = i.ImageHeight };

        /// <summary>Keeps known topics once each in canonical order; binNight only with an address that offers it.</summary>
        public static void Normalize(DeviceSession s)
        {
            var bins = Address(s.AddressId)?.BinNotificationAvailable == true;
            s.NotificationTopics = Topics.Where(t => s.NotificationTopics.Contains(t) && (t != "binNight" || bins)).ToList();
        }

        public static object SessionBody(DeviceSession s)
        {
            lock (ApiState.Sync)
            {
                var a = Address(s.AddressId);
                return new
                {
                    addressId = s.AddressId,
                    pushToken = s.PushToken,
                    binNotificationAvailable = a?.BinNotificationAvailable ?? false,
                    notificationTopics = s.NotificationTopics.ToArray(),
                    eventOccurrenceSubscriptions = s.EventOccurrenceSubscriptions.ToArray(),
                    homeInfo = HomeInfo(a)
                };
            }
        }

        static object HomeInfo(SeedAddress a)
        {
            var w = Seed.Water;
            return new
            {
                binCollections = BinCollections(a),
                waterRestrictions = new
                {
                    binTypeId = w.BinTypeId,
                    waterActionDescription = w.WaterActionDescription,
                    restrictionLevel = w.RestrictionLevel,
                    sprinklerDays = w.SprinklerDays,
                    waterTelemetry = new
                    {
                        data = w.Telemetry.Select(t => new { groupHeader = t.GroupHeader, label = t.Label, value = t.Value, unit = t.Unit, dateTime = Now.AddHours(-t.HoursAgo) })
                    },
                    externalLinks = w.ExternalLinks
                },
                homeScreenText = Seed.Home
            };
        }

        /// <summary>General waste weekly on the address's weekday; recycling on that weekday of even (or odd) ISO weeks.</summary>
        static List<object> BinCollections(SeedAddress a)
        {
            if (a?.Bins == null)
            {
                return new List<object>();
            }
            var day = Enum.Parse<DayOfWeek>(a.Bins.Weekday, true);
            var general = Today.AddDays(((int)day - (int)Today.DayOfWeek + 7) % 7);
            var recycling = (ISOWeek.GetWeekOfYear(general) % 2 == 0) == a.Bins.RecyclingEvenWeeks ? general : general.AddDays(7);
            var c = CultureInfo.InvariantCulture;
            return new List<object>
            {
                new { binTypeId = 1, collectionScheduleDescription = $"Every {day} – next collection {general.ToString("ddd d MMM", c)}" },
                new { binTypeId = 2, collectionScheduleDescription = $"Every second {day} – next collection {recycling.ToString("ddd d MMM", c)}" }
            };
        }

        public static object AddressBody(SeedAddress a) => new
        {
            addressId = a.AddressId, streetAddress = a.StreetAddress, suburb = a.Suburb, postcode = a.Postcode, lat = a.Lat, lon = a.Lon,
            binNotificationAvailable = a.BinNotificationAvailable
        };

        /// <summary>Addresses whose "street suburb postcode" contains every token of the term.</summary>
        public static List<object> LookupAddresses(string term)
        {
            var tokens = (term ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            return Seed.Addresses
                .Where(a => tokens.Length > 0 && tokens.All(t => $"{a.StreetAddress} {a.Suburb} {a.Postcode}".Contains(t, StringComparison.OrdinalIgnoreCase)))
                .OrderBy(a => a.Street).ThenBy(a => a.Suburb).ThenBy(a => int.TryParse(a.Number, out var n) ? n : 0)
                .Take(20).Select(AddressBody).ToList();
        }

        public static object News(string baseUrl) => Seed.News.Select(n => new
        {
            id = n.Id,
            headline = n.Headline,
            date = Today.AddDays(n.DayOffset).AddHours(9).ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture),
            coverImage = Img(n.CoverImage ?? new Image { ImageUrl = "" }, baseUrl),
            content = n.Content,
            shareUrl = n.ShareUrl
        }).ToList();

        /// <summary>Features having any of the categories (all when none) whose bounding box meets the query box.</summary>
        public static object FeatureSummaries(double swLat, double swLon, double neLat, double neLon, ICollection<int> categories)
        {
            var (minLat, maxLat) = (Math.Min(swLat, neLat), Math.Max(swLat, neLat));
            var (minLon, maxLon) = (Math.Min(swLon, neLon), Math.Max(swLon, neLon));
            return new
            {
                features = Seed.Features
                    .Where(f => categories.Count == 0 || f.Properties.Categories.Any(categories.Contains))
                    .Where(f => f.Box[0] <= maxLat && f.Box[2] >= minLat && f.Box[1] <= maxLon && f.Box[3] >= minLon)
                    .OrderBy(f => f.Properties.SeqNo)
                    .Select(f => new
                    {
                        geometry = f.Geometry,
                        properties = new { id = f.Properties.Id, seqNo = f.Properties.SeqNo, name = f.Properties.Name, categories = f.Properties.Categories }
                    }).ToList(),
                message = (string)null
            };
        }

        public static object Feature(int id, string baseUrl)
        {
            var f = Seed.Features.FirstOrDefault(x => x.Properties.Id == id);
            if (f == null)
            {
                return null;
            }
            var p = f.Properties;
            return new
            {
                geometry = f.Geometry,
                properties = new
                {
                    id = p.Id, seqNo = p.SeqNo, name = p.Name, categories = p.Categories, description = p.Description, businessHours = p.BusinessHours,
                    phone = p.Phone, wheelchairAccess = p.WheelchairAccess, address = p.Address, externalLinks = p.ExternalLinks,
                    images = p.Images.Select(i => Img(i, baseUrl)).ToList()
                }
            };
        }

        static string Stamp(DateTime d) => d.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);

        static object Summary(SeedEvent e, string baseUrl) => new
        {
            id = e.Id,
            name = e.Name,
            featured = e.Featured,
            coverImage = Img(e.CoverImage, baseUrl),
            occurrences = e.Occurrences.Select(o => new { id = o.Id, startDate = Stamp(o.StartAt), endDate = o.End == null ? null : Stamp(o.EndAt) }).ToList()
        };

        /// <summary>Events in any of the categories (all when none) with an occurrence overlapping [start 00:00, end 23:59:59].</summary>
        public static List<object> EventSummaries(DateTime start, DateTime end, ICollection<int> categories, string baseUrl) => Seed.Events
            .Where(e => categories.Count == 0 || e.Categories.Any(categories.Contains))
            .Where(e => e.Occurrences.Any(o => o.StartAt <= end.Date.AddDays(1).AddTicks(-1) && o.EndAt >= start.Date))
            .OrderBy(e => e.Occurrences.Min(o => o.StartAt))
            .Select(e => Summary(e, baseUrl)).ToList();

        /// <summary>Events whose decoded name, description or category labels contain the term.</summary>
        public static List<object> SearchEvents(string term, string baseUrl)
        {
            var labels = Seed.Categories.GetProperty("whatsOn").EnumerateArray().ToDictionary(c => c.GetProperty("id").GetInt32(), c => c.GetProperty("label").GetString());
            return Seed.Events
                .Where(e => !string.IsNullOrWhiteSpace(term) && string.Join(" ", new[] { WebUtility.HtmlDecode(e.Name), WebUtility.HtmlDecode(e.EventDescription) }
                    .Concat(e.Categories.Where(labels.ContainsKey).Select(c => labels[c]))).Contains(term.Trim(), StringComparison.OrdinalIgnoreCase))
                .OrderBy(e => e.Occurrences.Min(o => o.StartAt))
                .Select(e => Summary(e, baseUrl)).ToList();
        }

        public static object Event(int id, string baseUrl)
        {
            var e = Seed.Events.FirstOrDefault(x => x.Id == id);
            return e == null ? null : new
            {
                address = e.Address, eventDescription = e.EventDescription, phone = e.Phone, shareUrl = e.ShareUrl, shareUrlLabel = e.ShareUrlLabel,
                eventSummary = Summary(e, baseUrl)
            };
        }

        /// <summary>The [summaryId, occurrenceId] pair of an occurrence id, or null.</summary>
        public static int[] Occurrence(int occurrenceId) =>
            Seed.Events.Where(e => e.Occurrences.Any(o => o.Id == occurrenceId)).Select(e => new[] { e.Id, occurrenceId }).FirstOrDefault();

        public static object NotificationHistory()
        {
            lock (ApiState.Sync)
            {
                return ApiState.Notifications.Select(n => new
                {
                    messageTitle = n.MessageTitle, messageBody = n.MessageBody, messageUrl = n.MessageUrl,
                    sentDateTime = DateTime.SpecifyKind(n.SentDateTime, DateTimeKind.Unspecified), isExpired = n.IsExpired
                }).ToList();
            }
        }

        // Google: the council addresses plus a few landmarks.
        static IEnumerable<SeedAddress> Book => Seed.Addresses.Concat(Seed.Landmarks);

        public static List<object> Predictions(string input)
        {
            var tokens = (input ?? "").Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            // Autocomplete here searches only the seeded addresses and landmarks, keeps those
            // whose description contains every space- or comma-separated token (case-insensitive),
            // and returns them in seed order; Google instead predicts from its whole place
            // database and ranks the matches.
            return Book.Where(a => tokens.Length > 0 && tokens.All(t => a.Description.Contains(t, StringComparison.OrdinalIgnoreCase)))
                .Take(5).Select(a => (object)new { Description = a.Description, Id = a.PlaceId, PlaceId = a.PlaceId }).ToList();
        }

        public static object Place(string placeId) => Book.Where(a => a.PlaceId == placeId).Select(GoogleResult).FirstOrDefault();

        /// <summary>The place nearest to the point within 2 km, or null.</summary>
        public static object Nearest(double lat, double lon)
        {
            double Km(SeedAddress a) => 111.2 * Math.Sqrt(Math.Pow(a.Lat - lat, 2) + Math.Pow((a.Lon - lon) * Math.Cos(lat * Math.PI / 180), 2));
            var near = Book.OrderBy(Km).FirstOrDefault();
            // A point more than 2 km from every seeded place gives null here, and any other point
            // gives just the one nearest seeded place; Google's reverse geocoding resolves points
            // wherever it has map data and returns several results, from street address up to
            // locality and country.
            return near != null && Km(near) <= 2 ? GoogleResult(near) : null;
        }

        static object GoogleResult(SeedAddress a)
        {
            var components = new List<object>();
            void Add(string name, string shortName, params string[] types)
            {
                if (!string.IsNullOrEmpty(name))
                {
                    components.Add(new { LongName = name, ShortName = shortName ?? name, Types = types });
                }
            }
            Add(a.Number, null, "street_number");
            Add(a.Street, null, "route");
            Add(a.Suburb, null, "locality", "political");
            // State and country are fixed to Queensland and Australia for every seeded place,
            // whereas Google reports each place's own state and country.
            Add("Queensland", "QLD", "administrative_area_level_1", "political");
            Add("Australia", "AU", "country", "political");
            Add(a.Postcode, null, "postal_code");
            // Every result here claims ROOFTOP accuracy, has a viewport fixed at 0.00135 degrees
            // either side of the point, and is typed only street_address or point_of_interest;
            // Google sets the accuracy (ROOFTOP, RANGE_INTERPOLATED, GEOMETRIC_CENTER or
            // APPROXIMATE), the viewport and the list of types separately for each result.
            var corner = new Func<double, object>(d => new { Lat = a.Lat + d, Lng = a.Lon + d });
            return new
            {
                Geometry = new
                {
                    Location = new { Lat = a.Lat, Lng = a.Lon },
                    LocationType = "ROOFTOP",
                    Viewport = new { Northeast = corner(0.00135), Southwest = corner(-0.00135) }
                },
                AddressComponents = components,
                FormattedAddress = a.Formatted,
                PlaceId = a.PlaceId,
                Types = new[] { string.IsNullOrEmpty(a.Name) ? "street_address" : "point_of_interest" }
            };
        }
    }
}
