/*
 * Report category entry with a label, extra info, display order, id and a bins-page visibility
 * flag.
 */
namespace PriteTia.Models
{
    public class ReportAProblem
    {
        public string Label { get; set; }
        public string AdditionalInfo { get; set; }
        public int Order { get; set; }
        public bool ShowOnBinsPage { get; set; }
        public int Id { get; set; }
    }
}
