/*
 * MvvmCross messenger message whose DisplayMainMenu is nullable and settable, so a sender may
 * leave it unset.
 */
using MvvmCross.Plugin.Messenger;

namespace PriteTia.Messages
{
    public class MainMenuDisplayMessage : MvxMessage
    {
        public MainMenuDisplayMessage(object sender)
            : base(sender)
        {

        }

        public bool? DisplayMainMenu { get; set; }
    }
}
