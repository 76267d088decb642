/*
 * Models a geocoding response: a status plus a list of Result entries, each with address
 * components and a Geometry that carries the location, viewport and bounds. Northeast and
 * Northeast2, and Southwest and Southwest2, have identical shapes; the viewport uses the first
 * pair and the bounds the second.
 */
using System.Collections.Generic;

namespace PriteTia.Models
{
    /// <summary>
    /// One named part of an address, in long and short form, tagged with its types.
    /// </summary>
    public class AddressComponent
    {
        public string LongName { get; set; }
        public string ShortName { get; set; }
        public List<string> Types { get; set; }
    }


    public class Northeast
    {
        public double Lat { get; set; }
        public double Lng { get; set; }
    }

    public class Southwest
    {
        public double Lat { get; set; }
        public double Lng { get; set; }
    }

    public class Viewport
    {
        public Northeast Northeast { get; set; }
        public Southwest Southwest { get; set; }
    }

    public class Northeast2
    {
        public double Lat { get; set; }
        public double Lng { get; set; }
    }

    public class Southwest2
    {
        public double Lat { get; set; }
        public double Lng { get; set; }
    }

    public class Bounds
    {
        public Northeast2 Northeast { get; set; }
        public Southwest2 Southwest { get; set; }
    }

    public class GeoCodeAddress
    {
        public List<Result> Results { get; set; }
        public string Status { get; set; }
    }
}
