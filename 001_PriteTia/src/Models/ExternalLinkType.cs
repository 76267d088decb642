/*
 * Kinds of external link: an email address or a website.
 */
namespace PriteTia.Models
{
    public enum ExternalLinkType
    {
        Email,
        Website
    }
}
