/*
 * Shape made of a list of points, paired with its feature summary.
 */
using System.Collections.Generic;

namespace PriteTia.Models
{
    public class Polygon
    {
        public List<Point> Points { get; set; }
        public FeatureSummary FeatureSummary { get; set; }
    }
}
