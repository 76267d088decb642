// Stand-in for Xamarin.Essentials Connectivity: the device's network (StandIns.DeviceState.IsOnline).
using System;
using StandIns;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access) => NetworkAccess = access;

        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        private static EventHandler<ConnectivityChangedEventArgs> _changed;

        static Connectivity()
        {
            DeviceState.NetworkChanged += (s, e) => _changed?.Invoke(null, new ConnectivityChangedEventArgs(NetworkAccess));
        }

        /// <summary>
        /// Only Internet or None; the real class can also report Local, ConstrainedInternet and
        /// Unknown.
        /// </summary>
        public static NetworkAccess NetworkAccess => DeviceState.IsOnline ? NetworkAccess.Internet : NetworkAccess.None;

        // The app's process ends between runs (DeviceState.Reset): its handlers go with it.
        internal static void Reset() => _changed = null;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged
        {
            add => _changed += value;
            remove => _changed -= value;
        }
    }
}
