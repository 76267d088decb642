/*
 * Models a latitude/longitude rectangle given by two corners and supports containment, union and
 * scaling. Every method takes the min and max of the stored corners, so results stay correct when
 * the SW and NE values are swapped. IsInside and CombineWith log a debug line on each call through
 * an IMvxLog resolved from the MvvmCross IoC container, so that container must be set up before
 * they run. Scale does no logging.
 */
using System.Linq;
using MvvmCross;
using MvvmCross.Logging;

namespace PriteTia.Models
{
    public class MapAreaModel
    {
        public double SouthWestLat { get; set; }
        public double SouthWestLon { get; set; }
        public double NorthEastLat { get; set; }
        public double NorthEastLon { get; set; }

        public override string ToString()
        {
            return string.Format("SW=({0},{1}) NE=({2}, {3})", SouthWestLat, SouthWestLon, NorthEastLat, NorthEastLon);
        }

        /// <summary>
        /// Does this map area contain the other mapArea (touching edges counts as inside)
        /// </summary>
        /// <param name="mapArea">Inner map area</param>
        public bool IsInside(MapAreaModel mapArea)
        {
            // All four corner coordinates of the other area must fall within this area's ranges,
            // with bounds inclusive. For example, SW(0,0) NE(10,10) contains SW(0,0) NE(10,5) but
            // not SW(0,0) NE(11,5).
            var result = IsLatitudeInside(mapArea.NorthEastLat)
                         && IsLatitudeInside(mapArea.SouthWestLat)
                         && IsLongitudeInside(mapArea.NorthEastLon)
                         && IsLongitudeInside(mapArea.SouthWestLon);

            Mvx.IoCProvider.Resolve<IMvxLog>().Debug($"MapAreaModel.IsInside [{this}].IsInside({mapArea}) = {result}");

            return result;
        }

        /// <summary>
        /// Combine with another map area to form a new map area to cover both areas
        /// </summary>
        public MapAreaModel CombineWith(MapAreaModel mapArea)
        {
            // Builds the union box from the extremes of all four values on each axis. For example,
            // SW(0,0) NE(10,10) combined with SW(5,5) NE(20,15) gives SW(0,0) NE(20,15).
            double[] lons = { SouthWestLon, NorthEastLon, mapArea.SouthWestLon, mapArea.NorthEastLon };
            double[] lats = { SouthWestLat, NorthEastLat, mapArea.SouthWestLat, mapArea.NorthEastLat };

            var result = new MapAreaModel
            {
                SouthWestLat = lats.Min(),
                SouthWestLon = lons.Min(),
                NorthEastLat = lats.Max(),
                NorthEastLon = lons.Max()
            };

            Mvx.IoCProvider.Resolve<IMvxLog>().Debug($"MapAreaModel.IsInside [{this}].CombineWith({mapArea}) = {result}");

            return result;
        }

        public MapAreaModel Scale(double scale)
        {
            // Height and width are scaled around the centre point and then clamped to ±90 latitude
            // and ±180 longitude.
            var latCentre = (SouthWestLat + NorthEastLat) / 2;
            var lonCentre = (SouthWestLon + NorthEastLon) / 2;

            var southLat = System.Math.Min(SouthWestLat, NorthEastLat);
            var northLat = System.Math.Max(SouthWestLat, NorthEastLat);
            var westLon = System.Math.Min(SouthWestLon, NorthEastLon);
            var eastLon = System.Math.Max(SouthWestLon, NorthEastLon);

            var height = (northLat - southLat) * scale;
            var width = (eastLon - westLon) * scale;

            // Clamping can cut one side only, so a clamped result is no longer centred. For
            // example, SW(0,0) NE(10,20) scaled by 2 gives SW(-5,-10) NE(15,30), while SW(80,0)
            // NE(90,20) gives an NE latitude of 90 instead of 95.
            return new MapAreaModel
            {
                SouthWestLat = System.Math.Max(-90, latCentre - height / 2),
                SouthWestLon = System.Math.Max(-180, lonCentre - width / 2),
                NorthEastLat = System.Math.Min(90, latCentre + height / 2),
                NorthEastLon = System.Math.Min(180, lonCentre + width / 2)
            };
        }


        /// <summary>
        /// Inclusive range test against this area's latitudes, taking the two corners in either
        /// order.
        /// </summary>
        private bool IsLatitudeInside(double latToTest)
        {
            var latMin = System.Math.Min(SouthWestLat, NorthEastLat);
            var latMax = System.Math.Max(SouthWestLat, NorthEastLat);

            return latToTest >= latMin && latToTest <= latMax;
        }

        private bool IsLongitudeInside(double lonToTest)
        {
            var lonMin = System.Math.Min(SouthWestLon, NorthEastLon);
            var lonMax = System.Math.Max(SouthWestLon, NorthEastLon);

            return lonToTest >= lonMin && lonToTest <= lonMax;
        }
    }
}
