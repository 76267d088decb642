/*
 * MvvmCross messenger message with a settable NavigationStarted flag, which is false after
 * construction until a sender sets it.
 */
using MvvmCross.Plugin.Messenger;

namespace PriteTia.Messages
{
    public class NavigatingExternallyMessage : MvxMessage
    {
        public NavigatingExternallyMessage(object sender)
            : base(sender)
        {

        }

        public bool NavigationStarted { get; set; }
    }
}
