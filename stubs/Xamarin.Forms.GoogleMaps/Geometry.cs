// Stands in for Xamarin.Forms.GoogleMaps: Position, Distance and MapSpan, with real degree and kilometre geometry.
using System;

namespace Xamarin.Forms.GoogleMaps
{
    /// <summary>A latitude/longitude pair; latitude is clamped to [-90, 90] and longitude to [-180, 180].</summary>
    public struct Position : IEquatable<Position>
    {
        public Position(double latitude, double longitude)
        {
            Latitude = Math.Min(Math.Max(latitude, -90d), 90d);
            Longitude = Math.Min(Math.Max(longitude, -180d), 180d);
        }

        public double Latitude { get; }
        public double Longitude { get; }

        public bool Equals(Position other) => Latitude == other.Latitude && Longitude == other.Longitude;
        public override bool Equals(object obj) => obj is Position other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(Latitude, Longitude);
        public static bool operator ==(Position left, Position right) => left.Equals(right);
        public static bool operator !=(Position left, Position right) => !left.Equals(right);
        public override string ToString() => $"{Latitude}, {Longitude}";
    }

    /// <summary>A length, kept in metres.</summary>
    public struct Distance : IEquatable<Distance>
    {
        private const double MetersPerMile = 1609.344;

        public Distance(double meters) => Meters = meters;

        public double Meters { get; }
        public double Kilometers => Meters / 1000d;
        public double Miles => Meters / MetersPerMile;

        public static Distance FromMeters(double meters) => new Distance(meters);
        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * 1000d);
        public static Distance FromMiles(double miles) => new Distance(miles * MetersPerMile);

        public bool Equals(Distance other) => Meters == other.Meters;
        public override bool Equals(object obj) => obj is Distance other && Equals(other);
        public override int GetHashCode() => Meters.GetHashCode();
    }

    /// <summary>
    /// A region: its centre and its full north-south (LatitudeDegrees) and east-west (LongitudeDegrees) extent.
    /// A degree of latitude is 1/360 of the earth's circumference; a degree of longitude shrinks with cos(latitude).
    /// </summary>
    public sealed class MapSpan : IEquatable<MapSpan>
    {
        internal const double KilometersPerDegree = 40075.016686 / 360d;
        private const double MinimumDegrees = 1e-9;

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = Math.Min(Math.Max(latitudeDegrees, MinimumDegrees), 180d);
            LongitudeDegrees = Math.Min(Math.Max(longitudeDegrees, MinimumDegrees), 360d);
        }

        public Position Center { get; }
        public double LatitudeDegrees { get; }
        public double LongitudeDegrees { get; }

        /// <summary>Half of the shorter side, so a circle of this radius around Center fits in the span.</summary>
        public Distance Radius => Distance.FromKilometers(Math.Min(LatitudeDegrees * KilometersPerDegree,
            LongitudeDegrees * KilometersPerDegree * CosLatitude(Center.Latitude)) / 2d);

        public static MapSpan FromCenterAndRadius(Position center, Distance radius) =>
            new MapSpan(center, 2d * radius.Kilometers / KilometersPerDegree,
                2d * radius.Kilometers / (KilometersPerDegree * CosLatitude(center.Latitude)));

        /// <summary>True when the position lies inside the span.</summary>
        public bool Contains(Position position)
        {
            var dLon = Math.Abs(position.Longitude - Center.Longitude) % 360d;
            return Math.Abs(position.Latitude - Center.Latitude) <= LatitudeDegrees / 2d
                && Math.Min(dLon, 360d - dLon) <= LongitudeDegrees / 2d;
        }

        internal static double CosLatitude(double latitude) => Math.Max(Math.Cos(latitude * Math.PI / 180d), 1e-9);

        public bool Equals(MapSpan other) => other is not null && Center == other.Center
            && LatitudeDegrees == other.LatitudeDegrees && LongitudeDegrees == other.LongitudeDegrees;
        public override bool Equals(object obj) => Equals(obj as MapSpan);
        public override int GetHashCode() => HashCode.Combine(Center, LatitudeDegrees, LongitudeDegrees);
        public override string ToString() => $"({Center}) {LatitudeDegrees} x {LongitudeDegrees}";
    }
}
