/*
 * Immutable MvvmCross messenger message that asks for feature summaries. It carries the categories
 * to use and whether a loading spinner should show, both fixed at construction.
 */
using PriteTia.Models;
using MvvmCross.Plugin.Messenger;

namespace PriteTia.Messages
{
    public class GetFeatureSummariesMessage : MvxMessage
    {
        public GetFeatureSummariesMessage(object sender, Categories categories, bool showLoadingSpinner) : base(sender)
        {
            Categories = categories;
            ShowLoadingSpinner = showLoadingSpinner;
        }

        public Categories Categories { get; }
        public bool ShowLoadingSpinner { get; }
    }
}
