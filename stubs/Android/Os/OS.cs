// Stands in for Mono.Android's Android.OS (Bundle, Build), Android.Runtime, Android.Util (DisplayMetrics),
// Android.Net (connectivity: the device's network from StandIns.DeviceState; no proxy is configured),
// Android.Provider (settings actions) and Android.Media (the key click).
using System;
using System.Collections.Generic;
using System.Linq;
using StandIns;

namespace Android.OS
{
    /// <summary>A key/value store handed between the OS and the app.</summary>
    public class Bundle
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public void PutString(string key, string value) => _values[key] = value;
        public string GetString(string key) => _values.TryGetValue(key, out var value) ? value as string : null;
        public object Get(string key) => _values.TryGetValue(key, out var value) ? value : null;
        public bool ContainsKey(string key) => _values.ContainsKey(key);
        public ICollection<string> KeySet() => _values.Keys.ToList();
        public void Remove(string key) => _values.Remove(key);
        public bool IsEmpty => _values.Count == 0;
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21,
        M = 23,
        O = 26,
        P = 28,
        Q = 29,
        R = 30,
        S = 31,
        Tiramisu = 33
    }

    public class Build
    {
        /// <summary>The device runs Android 13.</summary>
        public class VERSION
        {
            /// <summary>
            /// Fixed at Tiramisu in this stub, so version checks always take the Android 13 branch;
            /// on a device Build.VERSION.SdkInt reports the API level it actually runs.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
            public static string Release => "13";
        }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception e)
        {
            Exception = e;
        }

        public Exception Exception { get; }
        public bool Handled { get; set; }
    }

    public static class AndroidEnvironment
    {
        /// <summary>Raised for an exception nobody caught on the main thread, before the app would crash.</summary>
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        /// <summary>Raises UnhandledExceptionRaiser; true when a handler marked the exception handled.</summary>
        internal static bool Raise(Exception exception)
        {
            var args = new RaiseThrowableEventArgs(exception);
            UnhandledExceptionRaiser?.Invoke(null, args);
            return args.Handled;
        }
    }
}

namespace Android.Util
{
    public class DisplayMetrics
    {
        public float Density { get; set; }
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
    }
}

namespace Android.Net
{
    public class Uri
    {
        private readonly string _value;

        private Uri(string value)
        {
            _value = value;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        /// <summary>
        /// Takes whatever comes before the first colon anywhere in the text, so "a/b:c" gives
        /// "a/b"; Android's Uri gives no scheme when a '/', '?' or '#' comes before that colon.
        /// </summary>
        public string Scheme => _value.Contains(':') ? _value.Substring(0, _value.IndexOf(':')) : null;

        public override string ToString() => _value;
    }

    /// <summary>The device's network connections; connected when StandIns.DeviceState.IsOnline.</summary>
    public class ConnectivityManager
    {
        private static readonly Network Wifi = new Network(100);

        public NetworkInfo ActiveNetworkInfo => DeviceState.IsOnline ? new NetworkInfo(Wifi) : null;
        /// <summary>The system's HTTP proxy: none is configured on this device.</summary>
        public ProxyInfo DefaultProxy => null;
        public Network[] GetAllNetworks() => DeviceState.IsOnline ? new[] { Wifi } : new Network[0];
        public NetworkInfo GetNetworkInfo(Network network) => DeviceState.IsOnline && network == Wifi ? new NetworkInfo(network) : null;
        public LinkProperties GetLinkProperties(Network network) => DeviceState.IsOnline && network == Wifi ? new LinkProperties() : null;
    }

    public class Network
    {
        internal Network(int id)
        {
            Id = id;
        }

        internal int Id { get; }

        public override string ToString() => Id.ToString();
    }

    public class NetworkInfo
    {
        private readonly Network _network;

        internal NetworkInfo(Network network)
        {
            _network = network;
        }

        public bool IsConnected => true;

        public override string ToString() => $"[type: WIFI[], state: CONNECTED/CONNECTED, network: {_network}]";
    }

    public class LinkProperties
    {
        public ProxyInfo HttpProxy => null;
    }

    public class ProxyInfo
    {
        public ProxyInfo(string host, int port)
        {
            Host = host;
            Port = port;
        }

        public string Host { get; }
        public int Port { get; }
    }
}

namespace Android.Provider
{
    public class Settings
    {
        public const string ActionAppNotificationSettings = "android.settings.APP_NOTIFICATION_SETTINGS";
        public const string ExtraAppPackage = "android.provider.extra.APP_PACKAGE";
    }
}

namespace Android.Media
{
    public enum SoundEffect
    {
        KeyClick = 0
    }

    /// <summary>The device's speaker: nothing is heard here.</summary>
    public class AudioManager
    {
        public void PlaySoundEffect(SoundEffect effectType)
        {
        }
    }
}
