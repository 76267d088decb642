/*
 * Problem report payload holding the category id, contact details, comments, an address with
 * latitude and longitude, and attached files as ReportFiles byte arrays.
 */
using System.Collections.Generic;

namespace PriteTia.Models
{
    public class Report
    {
        public string Address { get; set; }
        public int CategoryId { get; set; }
        public string Comments { get; set; }
        public string Email { get; set; }
        public List<ReportFiles> Files { get; set; }
        public double Lat { get; set; }
        public double Lon { get; set; }
        public string Name { get; set; }
        public string PhoneNumber { get; set; }
    }
}
