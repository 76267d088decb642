/*
 * Holds a water restriction description and its bin type id.
 */
using Xamarin.Forms;

namespace PriteTia.Models
{
    public partial class WaterRestriction
    {
        public int BinTypeId { get; set; }
        public string WaterActionDescription { get; set; }
    }
}
