/*
 * MvvmCross messenger message whose Url is assigned after construction and stays null until set.
 */
using MvvmCross.Plugin.Messenger;

namespace PriteTia.Messages
{
    public class OpenUrlMessage : MvxMessage
    {
        public OpenUrlMessage(object sender)
            : base(sender)
        {

        }

        public string Url { get; set; }
    }
}
