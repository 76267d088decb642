/*
 * Carries the state a sliding panel has moved into.
 */
namespace PriteTia.Interaction
{
    public class StateChangedEventArgs
    {
        public SlidingPanelState State { get; set; }
    }
}
