/*
 * Moves a sliding panel between hidden, collapsed and expanded states; each move takes a uint
 * length.
 */
using PriteTia.Interaction;

namespace PriteTia.Interfaces
{
    public interface ISlidingPanel
    {
        SlidingPanelState CurrentState { get; }

        void ShowCollapsedPanel(uint length);

        void ShowExpandedPanel(uint length);

        void HidePanel(uint length);
    }
}
