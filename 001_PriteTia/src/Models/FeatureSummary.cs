/*
 * Models the light form of a map feature: geometry, an id, a sequence number, a name and category
 * ids, plus the colour and icon used to draw it. FeatureSummaryList wraps a set of them with a
 * message and a flag saying they came from cache.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace PriteTia.Models
{
    public class FeatureSummaryProperties
    {
        public List<int> Categories;
        public int Id;
        public int SeqNo;
        public string Name;
    }

    public class FeatureSummary
    {
        public Geometry Geometry;
        public FeatureSummaryProperties Properties;
        public string CategoryColour;
        public string CategoryIcon;
    }


    public class FeatureSummaryList
    {
        public List<FeatureSummary> Features { get; set; }
        public string Message { get; set; }
        public bool FromCache { get; set; }
    }
}
