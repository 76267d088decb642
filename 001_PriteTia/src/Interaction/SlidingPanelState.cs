/*
 * The three display states a sliding panel can be in.
 */
namespace PriteTia.Interaction
{
    public enum SlidingPanelState
    {
        Hidden,
        Collapsed,
        Expanded
    }
}
