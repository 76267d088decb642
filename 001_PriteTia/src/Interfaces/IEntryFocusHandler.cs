/*
 * Callbacks an entry's owner implements to react to focus gain and loss.
 */
namespace PriteTia.Interfaces
{
    public interface IEntryFocusHandler
    {
        void HandleFocused();

        void HandleUnfocused();
    }
}
