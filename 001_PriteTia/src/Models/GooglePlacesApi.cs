/*
 * Models Google Places responses: autocomplete predictions with their place ids, and a single
 * place result with geometry, formatted address, components and types. Each response carries the
 * service's status string.
 */
using System.Collections.Generic;

namespace PriteTia.Models
{
    /// <summary>
    /// One autocomplete suggestion with its display text and place id.
    /// </summary>
    public class Prediction
    {
        public string Description { get; set; }
        public string Id { get; set; }
        public string PlaceId { get; set; }
    }

    public class GoogleAddressList
    {
        public List<Prediction> Predictions { get; set; }
        public string Status { get; set; }
    }

    public class Location
    {
        public double Lat { get; set; }
        public double Lng { get; set; }
    }

    public class Result
    {
        public Geometry Geometry { get; set; }
        public List<AddressComponent> AddressComponents { get; set; }
        public string FormattedAddress { get; set; }
        public string PlaceId { get; set; }
        public List<string> Types { get; set; }
    }

    public class GoogleAddress
    {
        public Result Result { get; set; }
        public string Status { get; set; }
    }
}
