/*
 * Holds the list-level data for an event: featured flag, id, name, occurrences and cover image.
 */
using System.Collections.Generic;
using System.Net;

namespace PriteTia.Models
{
    public class EventSummary
    {
        public bool Featured { get; set; }
        public int Id { get; set; }
        private string _name;
        public string Name
        {
            // The raw value is stored and HTML entities are decoded on each read, so "&amp;" reads
            // as "&".
            get { return WebUtility.HtmlDecode(_name); }
            set { _name = value; }
        }

        public List<EventOccurrence> Occurrences { get; set; }
        public CoverImage CoverImage { get; set; }
    }
}
