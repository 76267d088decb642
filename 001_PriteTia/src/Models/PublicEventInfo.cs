/*
 * Plain record of an id, a display order and a label for a public event.
 */
namespace PriteTia.Models
{
    public class PublicEventInfo
    {
        public int Id { get; set; }
        public int Order { get; set; }
        public string Label { get; set; }
    }
}
