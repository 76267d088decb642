/*
 * Generic and non-generic view model bases that let ReactiveUI drive change notification on an
 * MvvmCross view model. The generic class carries the navigation parameter and result types. The
 * non-generic one fixes both to object for pages that use neither.
 */
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using MvvmCross.ViewModels;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using PriteTia.Helpers;
using PriteTia.Interfaces;
using ReactiveUI;
using Xamarin.Forms;

namespace PriteTia.ViewModels
{
    /// <summary>
    /// BaseViewModel with ReactiveUI support: [Reactive] properties and WhenAnyValue work on it, and
    /// changes raised through ReactiveUI also reach the PropertyChanged event that Forms bindings hear.
    /// </summary>
    public class MvxReactiveViewModel<TParam, TResult> : BaseViewModel<TParam, TResult>, IReactiveObject
    {
        public MvxReactiveViewModel(IStatusBarService statusBarService, INetworkService networkService, IMvxNavigationService navigationService, IMvxLog mvxLog) : base(statusBarService, networkService, navigationService, mvxLog)
        {
            // ReactiveUI extension calls that hook this object into ReactiveUI's change tracking;
            // because they run in the constructor, reactive properties of derived classes are
            // tracked from construction.
            this.SubscribePropertyChangingEvents();
            this.SubscribePropertyChangedEvents();
        }

        public event System.ComponentModel.PropertyChangingEventHandler PropertyChanging;

        void IReactiveObject.RaisePropertyChanging(System.ComponentModel.PropertyChangingEventArgs args) => PropertyChanging?.Invoke(this, args);

        /// <summary>
        /// Routed through the MvvmCross RaisePropertyChanged rather than invoked directly, so
        /// ReactiveUI changes take the same notification path as every other property.
        /// </summary>
        void IReactiveObject.RaisePropertyChanged(System.ComponentModel.PropertyChangedEventArgs args) => RaisePropertyChanged(args.PropertyName);
    }

    public class MvxReactiveViewModel : MvxReactiveViewModel<object, object>
    {
        public MvxReactiveViewModel(IStatusBarService statusBarService, INetworkService networkService, IMvxNavigationService navigationService, IMvxLog mvxLog) : base(statusBarService, networkService, navigationService, mvxLog)
        {
        }
    }
}
