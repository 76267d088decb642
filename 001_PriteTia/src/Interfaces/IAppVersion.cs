/*
 * Reports the app's version string and build string.
 */
namespace PriteTia.Interfaces
{
    public interface IAppVersion
    {
        string GetVersion();

        string GetBuild();
    }
}
