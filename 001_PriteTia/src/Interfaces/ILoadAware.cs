/*
 * Exposes a settable loading flag for an object.
 */
namespace PriteTia.Interfaces
{
    public interface ILoadAware
    {
        bool IsLoading { get; set; }
    }
}
