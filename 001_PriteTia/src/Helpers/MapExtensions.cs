/*
 * Converts the app's map models into GoogleMaps overlays. Each overlay's Tag holds the feature
 * summary, so ExtendedMap's pin click can pass that summary to FeatureSelectedCommand. Lines and
 * polygons take their colour from the category colour via ThingsToDoCategoryExtensions.GetColour.
 * Both are clickable, and polygons add a translucent fill.
 */
using System.Linq;
using PriteTia.Models;
using Xamarin.Forms.GoogleMaps;

namespace PriteTia.Helpers
{
    /// <summary>
    /// Turns the app's map features into GoogleMaps pins and shapes, each tagged with its feature.
    /// </summary>
    public static class MapExtensions
    {
        public static Pin ToGoogleMaps(this PinEx pin)
        {
            return new Pin
            {
                Type = PinType.Place,
                Position = pin.Coords,
                Label = pin.FeatureSummary?.Properties?.Name ?? string.Empty,
                Tag = pin.FeatureSummary,
                Icon = pin.CustomUnselectedIcon
            };
        }

        public static Polyline ToGoogleMaps(this LineString line)
        {
            var polyline = new Polyline
            {
                StrokeColor = ThingsToDoCategoryExtensions.GetColour(line.FeatureSummary?.CategoryColour),
                StrokeWidth = 4f,
                IsClickable = true,
                Tag = line.FeatureSummary
            };
            // Each model point becomes a GoogleMaps Position in the same order, so the line is
            // drawn through them in sequence.
            foreach (var position in line.Points.Select(p => new Position(p.Latitude, p.Longitude)))
            {
                polyline.Positions.Add(position);
            }

            return polyline;
        }

        /// <summary>
        /// Written in full because Models and Xamarin.Forms.GoogleMaps both define a Polygon.
        /// </summary>
        public static Xamarin.Forms.GoogleMaps.Polygon ToGoogleMaps(this Models.Polygon shape)
        {
            var colour = ThingsToDoCategoryExtensions.GetColour(shape.FeatureSummary?.CategoryColour);
            var polygon = new Xamarin.Forms.GoogleMaps.Polygon
            {
                StrokeColor = colour,
                StrokeWidth = 2f,
                FillColor = colour.MultiplyAlpha(0.3),
                IsClickable = true,
                Tag = shape.FeatureSummary
            };
            foreach (var position in shape.Points.Select(p => new Position(p.Latitude, p.Longitude)))
            {
                polygon.Positions.Add(position);
            }

            return polygon;
        }
    }
}
