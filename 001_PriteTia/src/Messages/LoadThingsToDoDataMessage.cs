/*
 * Immutable MvvmCross messenger message with a single loading-spinner flag, set once in the
 * constructor and read-only afterwards.
 */
using MvvmCross.Plugin.Messenger;

namespace PriteTia.Messages
{
    public class LoadThingsToDoDataMessage : MvxMessage
    {
        public LoadThingsToDoDataMessage(object sender, bool showLoadingSpinner) : base(sender)
        {
            ShowLoadingSpinner = showLoadingSpinner;
        }

        public bool ShowLoadingSpinner { get; }
    }
}
