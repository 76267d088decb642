/*
 * MvvmCross messenger message whose only payload is a read-only show-or-hide spinner flag set in
 * the constructor.
 */
using MvvmCross.Plugin.Messenger;

namespace PriteTia.Messages
{
    public class LoadingSpinnerMessage : MvxMessage
    {
        public LoadingSpinnerMessage(object sender, bool showLoadingSpinner) : base(sender)
        {

            ShowLoadingSpinner = showLoadingSpinner;
        }

        public bool ShowLoadingSpinner { get; }
    }
}
