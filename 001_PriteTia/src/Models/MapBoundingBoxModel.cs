/*
 * Map bounds given as two corner positions plus a separately stored visible centre position.
 */
using Xamarin.Forms.GoogleMaps;

namespace PriteTia.Models
{
    public class MapBoundingBoxModel
    {
        public Position SouthWestCorner { get; set; }
        public Position NorthEastCorner { get; set; }
        public Position VisibleCentre { get; set; }
    }
}
