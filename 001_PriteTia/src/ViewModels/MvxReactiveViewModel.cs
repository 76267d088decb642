using System.Linq.Expressions;
using System.Runtime.CompilerServices;

using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using MvvmCross.ViewModels;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using PriteTia.Helpers;
using PriteTia.Interfaces;
using Xamarin.Forms;

namespace PriteTia.ViewModels
{
    /// <summary>
    /// Closes both generic arguments to object and forwards the four services unchanged to the base
    /// constructor.
    /// </summary>
    public class MvxReactiveViewModel : MvxReactiveViewModel<object, object>
    {
        public MvxReactiveViewModel(IStatusBarService statusBarService, INetworkService networkService, IMvxNavigationService navigationService, IMvxLog mvxLog) : base(statusBarService, networkService, navigationService, mvxLog)
        {
        }
    }
}
