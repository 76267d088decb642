using Android.Views;
using PriteTia.Interfaces;

namespace PriteTia.Droid.Services
{
    /// <summary>
    /// While a report entry has focus the window resizes above the soft keyboard, so the focused
    /// field stays visible; afterwards the window pans again.
    /// </summary>
    public class EntryFocusHandler : IEntryFocusHandler
    {
        public void HandleFocused()
        {
            FormsActivity.Instance?.Window.SetSoftInputMode(SoftInput.AdjustResize);
        }

        public void HandleUnfocused()
        {
            FormsActivity.Instance?.Window.SetSoftInputMode(SoftInput.AdjustPan);
        }
    }
}
