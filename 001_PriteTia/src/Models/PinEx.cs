/*
 * Map pin data that links a coordinate and a feature summary to a custom unselected icon.
 */
using Xamarin.Forms.GoogleMaps;

namespace PriteTia.Models
{
    public class PinEx
    {
        public Position Coords { get; set; }
        public FeatureSummary FeatureSummary { get; set; }
        public BitmapDescriptor CustomUnselectedIcon { get; set; }
    }
}
