/*
 * Input for a report page: a title, address text and coordinates, and a flag that limits
 * categories to bin mode.
 */
namespace PriteTia.Models
{
    public class ReportPageModel
    {
        public string Title { get; set; }
        public bool LimitCategoriesToBinMode { get; set; }
        public double AddressLatitude { get; set; }
        public double AddressLongitude { get; set; }
        public string AddressDescription { get; set; }
    }
}
