/*
 * MvvmCross messenger message that carries only its sender and has no payload fields.
 */
using MvvmCross.Plugin.Messenger;

namespace PriteTia.Messages
{
    public class ApplicationResumedMessage : MvxMessage
    {
        public ApplicationResumedMessage(object sender)
            : base(sender)
        {

        }
    }
}
