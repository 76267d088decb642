/*
 * Bundles the home screen data: bin collections, water restrictions and the home screen text.
 */
using System.Collections.Generic;

namespace PriteTia.Models
{
    public class HomeInfo
    {
        public List<BinCollection> BinCollections { get; set; }
        public WaterRestriction WaterRestrictions { get; set; }
        public HomeScreenText HomeScreenText { get; set; }
    }
}
