/*
 * Carries the old and new sliding panel states of a transition.
 */
namespace PriteTia.Interaction
{
    public class StateChangingEventArgs
    {
        public SlidingPanelState OldState { get; set; }

        public SlidingPanelState NewState { get; set; }
    }
}
