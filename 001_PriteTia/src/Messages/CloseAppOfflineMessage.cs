/*
 * MvvmCross messenger message with no payload, so subscribers get only the sender and the message
 * type.
 */
using MvvmCross.Plugin.Messenger;

namespace PriteTia.Messages
{
    public class CloseAppOfflineMessage : MvxMessage
    {
        public CloseAppOfflineMessage(object sender)
            : base(sender)
        {

        }
    }
}
