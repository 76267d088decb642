using PriteTia.Models;

namespace PriteTia.Interfaces
{
    /// <summary>
    /// HandleUrlOpen returns whether the URL was handled.
    /// </summary>
    public interface IUrlService
    {
        bool HandleUrlOpen(string url);
        void ExecuteExternalLinkClicked(ExternalLink externalLink);
    }
}
