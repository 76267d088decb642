// Stands in for Mono.Android's Android.Content (Context, Intent), Android.Content.PM and Android.Content.Res
// (the device's resources: display metrics, the theme's action bar size, system ids and dimensions).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content.Res;
using Android.OS;
using Android.Util;

namespace Android.Content
{
    /// <summary>Access to the device: its services, resources and other apps.</summary>
    public abstract class Context
    {
        public const string ConnectivityService = "connectivity";
        public const string AudioService = "audio";
        public const string NotificationService = "notification";

        private Resources.Theme _theme;

        public virtual Context ApplicationContext => global::Android.App.Application.Context ?? this;
        public virtual Resources Resources => Resources.Device;
        public virtual Resources.Theme Theme => _theme ??= Resources.NewTheme();
        /// <summary>The app's package name (the app assembly's name, lower case).</summary>
        public virtual string PackageName => (ApplicationContext ?? this).GetType().Assembly.GetName().Name.ToLowerInvariant();

        /// <summary>
        /// In this stub only connectivity and audio give a manager; any other name,
        /// NotificationService included, gives null. Android returns the matching manager.
        /// </summary>
        public virtual object GetSystemService(string name) => name switch
        {
            ConnectivityService => new global::Android.Net.ConnectivityManager(),
            AudioService => new global::Android.Media.AudioManager(),
            _ => null
        };

        public string GetString(int resId) => Resources.GetString(resId);

        /// <summary>Opens another app's screen (the device's settings, a browser...): the device records it.</summary>
        public virtual void StartActivity(Intent intent) => StandIns.AndroidOS.StartActivity(intent);
    }

    public class Intent
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, global::Android.Net.Uri uri) : this(action)
        {
            Data = uri;
        }

        public string Action { get; set; }
        public global::Android.Net.Uri Data { get; set; }
        public string DataString => Data?.ToString();
        public ActivityFlags Flags { get; set; }
        public Bundle Extras { get; private set; }

        public Intent PutExtra(string name, string value)
        {
            (Extras ??= new Bundle()).PutString(name, value);
            return this;
        }

        public string GetStringExtra(string name) => Extras?.GetString(name);

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public override string ToString() =>
            $"{Action} {DataString} {string.Join(" ", Extras?.KeySet().Select(k => k + "=" + Extras.Get(k)) ?? Enumerable.Empty<string>())}".Trim();
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x4000000,
        NewTask = 0x10000000,
        SingleTop = 0x20000000
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        UiMode = 0x200,
        ScreenSize = 0x400
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }
}

namespace Android.Content.Res
{
    [Flags]
    public enum UiMode
    {
        NightNo = 0x10,
        NightYes = 0x20,
        NightMask = 0x30
    }

    public class Configuration
    {
        public UiMode UiMode { get; set; }
    }

    /// <summary>
    /// The device's resources: a phone of 1080x2220 px at density 3 (360x740 dp), its system ids and dimensions,
    /// and the app's strings (the app assembly's Resource.String ids, values from an embedded strings.xml if any).
    /// </summary>
    public class Resources
    {
        internal static readonly Resources Device = new Resources();

        // System resources the app looks up by name, with their dimension in dp where they have one.
        private static readonly Dictionary<string, (int Id, float Dp)> Known = new Dictionary<string, (int, float)>
        {
            ["android:id/search_mag_icon"] = (0x01020401, 0),
            ["android:dimen/status_bar_height"] = (0x01050020, 24),
            ["android:attr/actionBarSize"] = (global::Android.Resource.Attribute.ActionBarSize, 56)
        };

        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics { Density = 3f, WidthPixels = 1080, HeightPixels = 2220 };

        /// <summary>The id of a named resource ("pkg:type/name", or name with type and package); 0 when there is none.</summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            var package = defPackage;
            var type = defType;
            var colon = name.IndexOf(':');
            if (colon >= 0)
            {
                package = name.Substring(0, colon);
                name = name.Substring(colon + 1);
            }
            var slash = name.IndexOf('/');
            if (slash >= 0)
            {
                type = name.Substring(0, slash);
                name = name.Substring(slash + 1);
            }
            // For example, "android:dimen/status_bar_height", or "status_bar_height" with defType
            // "dimen" and defPackage "android", both build the key
            // android:dimen/status_bar_height. Only the three Known keys resolve here, while
            // Android would also find the app's own resources and any other resource that exists.
            return Known.TryGetValue($"{package}:{type}/{name}", out var entry) ? entry.Id : 0;
        }

        /// <summary>
        /// The status bar height gives 24 dp x 3 = 72 px. In this stub an unknown id gives 0,
        /// whereas Android throws Resources.NotFoundException.
        /// </summary>
        public int GetDimensionPixelSize(int id) => (int)Math.Round(DimensionOf(id));

        public string GetString(int resId)
        {
            var app = (global::Android.App.Application.Context ?? (object)this).GetType().Assembly;
            var name = app.GetTypes().Where(t => t.FullName.EndsWith(".Resource+String"))
                .SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Static))
                .FirstOrDefault(f => f.FieldType == typeof(int) && (int)f.GetValue(null) == resId)?.Name;
            if (name == null)
            {
                throw new NotFoundException($"String resource ID #0x{resId:x}");
            }
            var xml = app.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith("strings.xml"));
            if (xml != null)
            {
                using var stream = app.GetManifestResourceStream(xml);
                var value = XDocument.Load(stream).Descendants("string").FirstOrDefault(e => (string)e.Attribute("name") == name);
                if (value != null)
                {
                    return value.Value;
                }
            }
            return name;
        }

        public Theme NewTheme() => new Theme(this);

        internal float DimensionOf(int id) =>
            Known.Values.Where(e => e.Id == id).Select(e => e.Dp * DisplayMetrics.Density).FirstOrDefault();

        /// <summary>The theme's attribute values.</summary>
        public class Theme
        {
            private readonly Resources _resources;

            internal Theme(Resources resources)
            {
                _resources = resources;
            }

            public TypedArray ObtainStyledAttributes(int[] attrs) => new TypedArray(attrs.Select(_resources.DimensionOf).ToArray());
        }

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }
    }

    public class TypedArray
    {
        private readonly float[] _values;

        internal TypedArray(float[] values)
        {
            _values = values;
        }

        /// <summary>
        /// The action bar size gives 56 dp x 3 = 168. In this stub a stored 0 counts as missing and
        /// gives defValue; Android returns defValue only for an attribute the theme does not
        /// define.
        /// </summary>
        public float GetDimension(int index, float defValue) => index < _values.Length && _values[index] != 0 ? _values[index] : defValue;

        public void Recycle()
        {
        }
    }
}
