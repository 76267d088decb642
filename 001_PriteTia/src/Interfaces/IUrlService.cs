using PriteTia.Models;

namespace PriteTia.Interfaces
{
    /// <summary>
    /// HandleUrlOpen returns false when it opened the URL itself, and true when the caller should
    /// handle it.
    /// </summary>
    public interface IUrlService
    {
        bool HandleUrlOpen(string url);
        void ExecuteExternalLinkClicked(ExternalLink externalLink);
    }
}
