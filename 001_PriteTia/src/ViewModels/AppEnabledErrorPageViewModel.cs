using MvvmCross.Logging;
using MvvmCross.Navigation;
using PriteTia.Interfaces;

namespace PriteTia.ViewModels
{
    /// <summary>
    /// The message its page shows: a title, a body and when it was sent.
    /// </summary>
    public class AppEnabledErrorPageViewModel : BaseViewModel
    {
        public AppEnabledErrorPageViewModel(IStatusBarService statusBarService, INetworkService networkService, IMvxNavigationService navigationService, IMvxLog mvxLog) : base(statusBarService, networkService, navigationService, mvxLog)
        {
        }

        public string MessageTitle { get; set; }

        public string MessageBody { get; set; }

        public string FormattedSentDateTime { get; set; }
    }
}
