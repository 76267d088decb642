/*
 * Geometry kinds that match the GeoJSON geometry type names.
 */
namespace PriteTia.Models
{
    public enum GeometryType
    {
        MultiLineString,
        Point,
        Polygon,
        MultiPolygon,
        LineString,
        GeometryCollection,
    }
}
