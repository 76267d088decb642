/*
 * Holds display content for one bin type: extra info, a titled item list, a link whose title comes
 * in two parts, and titled placement and timing sections made of lines of text.
 */
using System.Collections.Generic;

namespace PriteTia.Models
{
    public class BinDetailsInfo
    {
        public string AdditionalBinInfo { get; set; }

        public string BinItemsTitle { get; set; }
        public List<string> BinItems { get; set; }

        public string BinFullLinkTitle1 { get; set; }
        public string BinFullLinkTitle2 { get; set; }
        public string BinFullLinkUrl { get; set; }

        public string PlacementTitle { get; set; }
        public List<string> PlacementContent { get; set; }

        public string TimingTitle { get; set; }
        public List<string> TimingContent { get; set; }
    }
}
