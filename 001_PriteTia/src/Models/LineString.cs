/*
 * A drawn line's points paired with the feature summary it belongs to.
 */
using System.Collections.Generic;

namespace PriteTia.Models
{
    public class LineString
    {
        public List<Point> Points { get; set; }

        public FeatureSummary FeatureSummary { get; set; }
    }
}
