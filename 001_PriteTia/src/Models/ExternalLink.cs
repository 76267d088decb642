/*
 * Describes a titled link whose type decides how it is opened.
 */
namespace PriteTia.Models
{
    public class ExternalLink
    {
        public string Title { get; set; }
        public string Url { get; set; }
        public ExternalLinkType Type { get; set; }
    }
}
