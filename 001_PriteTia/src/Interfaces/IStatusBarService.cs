/*
 * Sets the status bar colour and tint, and reports its height and whether it is hidden.
 */
using Xamarin.Forms;

namespace PriteTia.Interfaces
{
    public interface IStatusBarService
    {
        void SetStatusBarColor(Color color, bool darkStatusBarTint);

        int StatusBarHeight { get; }

        bool IsStatusBarHidden { get; }
    }
}
