/*
 * Holds the full details of one event: address, description, phone, share link and its summary.
 */
namespace PriteTia.Models
{
    public class Event
    {
        public string Address { get; set; }
        public string EventDescription { get; set; }
        public EventSummary EventSummary { get; set; }
        public string Phone { get; set; }
        public string ShareUrl {get;set;}
        public string ShareUrlLabel { get; set;}
    }
}
