/*
 * Map and location helpers: a default map position and two delay values, and builders for map
 * spans, pins and bounding boxes. It also requests location permission and looks up the current
 * position with a timeout in seconds. Finally, it builds URIs for a Google place search and for
 * Google or Apple Maps directions.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PriteTia.Models;
using Xamarin.Forms.GoogleMaps;

namespace PriteTia.Interfaces
{
    public interface ILocationService
    {
        Position DefaultMapPosition { get; }
        int CentreMapDelay { get; }
        int InfoDisplayDelay { get; }

        MapSpan GetMapSpanForPosition(Position position, double radius = 1);
        Pin GetPinForPosition(Position position, string label = "");
        List<Pin> GetPinListForPosition(Position position, string label = "");

        MapBoundingBoxModel GetBoundingBoxFromMapSpan(MapSpan visibleRegion);

        Task<bool> AskForCurrentLocationPermission();
        Task<Position> GetCurrentLocation(int timeoutSec = 1);

        System.Uri GetGoogleAddressPlaceUrl(string placeQuery);
        System.Uri GetGoogleMapsDirection(string origin, string destination);
        System.Uri GetAppleMapsDirection(string destination);
    }
}
