/*
 * Checks the network and navigates; AppOfflineRequired can only be set.
 */
using System.Threading.Tasks;

namespace PriteTia.Interfaces
{
    public interface INetworkService
    {
        bool AppOfflineRequired { set; }

        Task CheckNetworkAndNavigate();
    }
}
