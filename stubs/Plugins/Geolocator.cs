// Stand-in for Plugin.Geolocator: the device's position and location switch (StandIns.DeviceState).
using System;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;
using StandIns;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            Timestamp = DateTimeOffset.Now;
        }

        public double Latitude { get; }
        public double Longitude { get; }
        public DateTimeOffset Timestamp { get; }
    }

    public interface IGeolocator
    {
        bool IsGeolocationEnabled { get; }
        Task<Position> GetPositionAsync(TimeSpan? timeout = null);
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; set; } = new DeviceGeolocator();
    }

    internal class DeviceGeolocator : IGeolocator
    {
        public bool IsGeolocationEnabled => DeviceState.LocationEnabled;

        /// <summary>The device's fix; fails when location is off or not permitted, as a real fix would.</summary>
        public Task<Position> GetPositionAsync(TimeSpan? timeout = null)
        {
            if (!DeviceState.LocationEnabled || !DeviceState.IsGranted("Location"))
            {
                // Here a refused or switched-off fix fails with InvalidOperationException, whereas
                // Plugin.Geolocator throws GeolocationException when permission is denied.
                return Task.FromException<Position>(new InvalidOperationException("Location is unavailable: switched off or not permitted."));
            }
            return Task.FromResult(new Position(DeviceState.Latitude, DeviceState.Longitude));
        }
    }
}
