/*
 * Models a GeoJSON-style geometry whose coordinates stay as raw JSON and are turned into Point
 * lists on demand. The JsonIgnore properties are not deserialised; each one reads Coordinates
 * every time it is accessed and builds new lists. The caller picks the property that matches the
 * nesting of Coordinates: Point for one position, Line for a list of positions, Polygon for a list
 * of rings, and Lines and Polygons for one more level.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PriteTia.Models
{
    public class Point
    {
        public double Latitude;
        public double Longitude;
    }

    public class Geometry
    {
        public GeometryType Type;

        /// <summary>
        /// GeoJSON gives the longitude first, then the latitude, each read as double.
        /// </summary>
        private Point ExtractPoint(JContainer container)
        {
            return new Point
            {
                Longitude = container[0].Value<double>(),
                Latitude = container[1].Value<double>()
            };
        }

        /// <summary>
        /// Reads only the first ring, which GeoJSON makes the outer boundary, so later rings are
        /// not read. E.g. [[[1,2],[3,4]]] gives two points, the first with Longitude 1 and Latitude
        /// 2.
        /// </summary>
        private List<Point> ExtractPolygon(JContainer container)
        {
            var points = new List<Point>();

            var arrayContainer = container[0].Value<JContainer>();
            foreach (JToken token in arrayContainer)
            {
                var coordinates = token.Value<JContainer>();
                var point = ExtractPoint(coordinates);
                points.Add(point);
            }

            return points;
        }

        private List<Point> ExtractLine(JContainer container)
        {
            var points = new List<Point>();

            foreach (JToken token in container)
            {
                var point = ExtractPoint(token.Value<JContainer>());
                points.Add(point);
            }

            return points;
        }

        //Point
        [JsonIgnore]
        public Point Point => ExtractPoint(Coordinates);

        //Polygon
        [JsonIgnore]
        public List<Point> Polygon => ExtractPolygon(Coordinates);

        //LineString
        [JsonIgnore]
        public List<Point> Line => ExtractLine(Coordinates);

        public List<Geometry> Geometries;

        //MultiLines
        [JsonIgnore]
        public List<List<Point>> Lines
        {
            get
            {
                var lines = new List<List<Point>>();

                // Each element is one line, itself a list of [longitude, latitude] positions.
                foreach (var lineToken in Coordinates)
                {
                    var container = lineToken.Value<JContainer>();
                    var line = new List<Point>();
                    foreach (var pointToken in container)
                    {
                        var ptContainer = pointToken.Value<JContainer>();
                        var point = ExtractPoint(ptContainer);
                        line.Add(point);
                    }
                    lines.Add(line);
                }

                return lines;
            }
        }

        //MultiPolygon
        [JsonIgnore]
        public List<List<Point>> Polygons
        {
            get
            {
                var outer = new List<List<Point>>();

                // Each element is one polygon's list of rings, so each polygon contributes only
                // its first ring.
                foreach (var item in Coordinates)
                {
                    var container = item.Value<JContainer>();
                    outer.Add(ExtractPolygon(container));
                }

                return outer;
            }
        }

        /// <summary>
        /// Holds the raw coordinate array, whose depth of nesting differs by geometry shape.
        /// </summary>
        public JContainer Coordinates;        
        /// <summary>
        /// These members let the same class hold the geometry of a geocoding Result.
        /// </summary>
        public Location Location { get; set; }
        public string LocationType { get; set; }
        public Viewport Viewport { get; set; }
        public Bounds Bounds { get; set; }
    }
}
