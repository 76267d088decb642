/*
 * MvvmCross messenger message with no payload, so the message type alone is the signal.
 */
using MvvmCross.Plugin.Messenger;

namespace PriteTia.Messages
{
    public class RefreshMainMenuMessage : MvxMessage
    {
        public RefreshMainMenuMessage(object sender)
            : base(sender)
        {

        }
    }
}
