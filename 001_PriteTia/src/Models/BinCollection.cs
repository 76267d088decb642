/*
 * Holds one bin collection entry: its schedule text and bin type id.
 */
namespace PriteTia.Models
{
    public class BinCollection
    {
        public string CollectionScheduleDescription { get; set; }
        public int BinTypeId { get; set; }
    }
}
