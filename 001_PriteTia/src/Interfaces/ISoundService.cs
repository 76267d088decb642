/*
 * Plays a keyboard click sound on request.
 */
namespace PriteTia.Interfaces
{
    public interface ISoundService
    {
        void KeyboardClick();
    }
}
