/*
 * Supplies map positions, spans, pins and bounding boxes, reads the device location behind
 * permission and enabled checks, and builds web URLs for place search and directions.
 * GetCurrentLocation runs its checks in a platform-specific order and turns each failure into an
 * ApiErrorException carrying a user-facing message. Pins are tagged with FeatureSummary objects
 * that take negative ids from a per-instance counter.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PriteTia.Exceptions;
using PriteTia.Helpers;
using PriteTia.Interfaces;
using PriteTia.Models;
using Plugin.Geolocator.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using MvvmCross.Logging;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Position = Xamarin.Forms.GoogleMaps.Position;

namespace PriteTia.Services
{
    public class LocationService : ILocationService
    {
        private readonly IGeolocator _geolocator;
        private readonly IPermissions _permissions;
        private readonly IMvxLog _mvxLog;

        public LocationService(IGeolocator geolocator, IPermissions permissions, IMvxLog mvxLog)
        {
            _geolocator = geolocator;
            _permissions = permissions;
            _mvxLog = mvxLog;

        }

        /// <summary>
        /// A new Position is built on each access, always with the same fixed coordinates.
        /// </summary>
        public Position DefaultMapPosition => new Position(-16.9186, 145.7781);

        public int CentreMapDelay { get; } = 1500;

        public int InfoDisplayDelay { get; } = 500;

        /// <summary>
        /// The radius is in kilometres, so the default gives a span reaching 1 km from the
        /// position.
        /// </summary>
        public MapSpan GetMapSpanForPosition(Position position, double radius = 1.0)
        {
            return MapSpan.FromCenterAndRadius(position, Distance.FromKilometers(radius));
        }

        /// <summary>
        /// Decremented on every pin, giving ids -1, -2, -3 and so on, so pins from one service
        /// instance never share an id.
        /// </summary>
        private int _singlePinCount = -1;

        /// <summary>
        /// Each call uses up one id from _singlePinCount, and the tag's icon name is always
        /// "pin_home".
        /// </summary>
        public Pin GetPinForPosition(Position position, string label = "")
        {
            return new Pin
            {
                Position = position,
                IsDraggable = false,
                Label = label,
                Type = PinType.Place,
                IsVisible = true,
                Tag = new FeatureSummary
                {
                    CategoryIcon = "pin_home",
                    Properties = new FeatureSummaryProperties()
                    {
                        Id = _singlePinCount--,
                        Name = string.Empty
                    }
                },
            };
        }

        /// <summary>
        /// Also uses up one id, through GetPinForPosition.
        /// </summary>
        public List<Pin> GetPinListForPosition(Position position, string label = "")
        {
            return new List<Pin>()
            {
                GetPinForPosition(position, label)
            };
        }

        /// <summary>
        /// LatitudeDegrees and LongitudeDegrees span the whole region, so half of each lies on
        /// either side of the centre.
        /// </summary>
        public MapBoundingBoxModel GetBoundingBoxFromMapSpan(MapSpan visibleRegion)
        {
            // Centre (10, 20) with LatitudeDegrees 2 and LongitudeDegrees 4 gives a south-west
            // corner of (9, 18) and a north-east corner of (11, 22).
            var southWestLat = visibleRegion.Center.Latitude - visibleRegion.LatitudeDegrees / 2;
            var southWestLon = visibleRegion.Center.Longitude - visibleRegion.LongitudeDegrees / 2;
            var northEastLat = visibleRegion.Center.Latitude + visibleRegion.LatitudeDegrees / 2;
            var northEastLon = visibleRegion.Center.Longitude + visibleRegion.LongitudeDegrees / 2;

            return new MapBoundingBoxModel
            {
                SouthWestCorner = new Position(southWestLat, southWestLon),
                NorthEastCorner = new Position(northEastLat, northEastLon),
                VisibleCentre = new Position(visibleRegion.Center.Latitude, visibleRegion.Center.Longitude)
            };
        }

        /// <summary>
        /// Permission is requested only when the check is not already Granted. Any result other
        /// than Granted, such as Denied, gives false.
        /// </summary>
        public async Task<bool> AskForCurrentLocationPermission()
        {
            var locationPermissionStatus = await _permissions.CheckPermissionStatusAsync<LocationWhenInUsePermission>();

            if (locationPermissionStatus != PermissionStatus.Granted)
            {
                var requestPermissionResult = await _permissions.RequestPermissionAsync<LocationWhenInUsePermission>();

                if (requestPermissionResult == PermissionStatus.Granted)
                {
                    locationPermissionStatus = requestPermissionResult;
                }
            }

            return locationPermissionStatus == PermissionStatus.Granted;
        }

        /// <summary>
        /// Android asks for permission before checking that geolocation is enabled, iOS checks in
        /// the reverse order, and other platforms skip both checks. A disabled service raises the
        /// disabled message, and a missing permission raises the unavailable message. The timeout
        /// is in seconds.
        /// </summary>
        public async Task<Position> GetCurrentLocation(int timeoutSec = 1)
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                if (!await AskForCurrentLocationPermission())
                {
                    throw new ApiErrorException(Copy.LocationServicesUnavailableError);
                }

                if (!_geolocator.IsGeolocationEnabled)
                {
                    throw new ApiErrorException(Copy.LocationServicesDisabledError);
                }
            }

            if (Device.RuntimePlatform == Device.iOS)
            {
                if (!_geolocator.IsGeolocationEnabled)
                {
                    throw new ApiErrorException(Copy.LocationServicesDisabledError);
                }

                if (!await AskForCurrentLocationPermission())
                {
                    throw new ApiErrorException(Copy.LocationServicesUnavailableError);
                }
            }

            // Only the position read is wrapped here, so exceptions from the permission checks
            // above pass straight out. Any failure here, a timeout included, is logged as a
            // warning and rethrown with the original as the inner exception.
            try
            {
                var position = await _geolocator.GetPositionAsync(TimeSpan.FromSeconds(timeoutSec));
                return new Position(position.Latitude, position.Longitude);
            }
            catch (Exception ex)
            {
                _mvxLog.WarnException("Error retrieving user's location", ex);
                throw new ApiErrorException(Copy.LocationServicesUnavailableError, ex);
            }
        }

        public Uri GetGoogleAddressPlaceUrl(string placeQuery)
        {
            // Only "&" is replaced; for example "Fish & Chips" becomes "query=Fish and Chips". A
            // null placeQuery throws on Replace.
            var query = placeQuery.Replace("&", "and");

            var webUrl = $"https://www.google.com.au/maps/search/?api=1&query={query}";

            _mvxLog.Debug($"Place URL: {webUrl}");

            return new System.Uri(webUrl);
        }

        public Uri GetGoogleMapsDirection(string origin, string destination)
        {
            // Uri.EscapeDataString throws on a null destination.
            var appDestination = Uri.EscapeDataString(destination);

            // The origin goes into the path as it is; the destination is escaped, so a "/", "&" or
            // "#" in the address stays part of it.
            var webTravelUrl = $"https://www.google.com.au/maps/dir/" +
                             $"{origin}/{appDestination}";

            _mvxLog.Debug($"Direction URL: {webTravelUrl}");

            return new System.Uri(webTravelUrl);
        }

        public Uri GetAppleMapsDirection(string destination)
        {
            // Escaped, so an "&" or "#" in the address does not end the query value.
            var appDestination = Uri.EscapeDataString(destination);
            const string webUrl = @"http://maps.apple.com/?q=";
            var webTravelUrl = $"{webUrl}{appDestination}";

            _mvxLog.Debug($"Direction URL: {webTravelUrl}");

            return new System.Uri(webTravelUrl);
        }
    }
}
