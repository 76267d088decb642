/*
 * Shows an error page whose parameter flags a session problem and offers a retry. RetryCommand
 * shows a loading dialog, reruns session setup through the base class and hides the dialog. It
 * then moves to MasterDetailViewModel only if a device key is now stored; otherwise the page
 * stays.
 */
using System;
using System.Reactive;
using ReactiveUI;
using MvvmCross.Navigation;
using Xamarin.Forms;
using ICommand = System.Windows.Input.ICommand;
using Command = Xamarin.Forms.Command;
using MvvmCross.Commands;
using MvvmCross;
using PriteTia.Interfaces;
using MvvmCross.Logging;
using MvvmCross.ViewModels;

namespace PriteTia.ViewModels
{
    public class ErrorPageViewModel : BaseViewModel<bool, object>
    {
        public bool SessionIssue { get; private set; }
        
        private readonly IHelperSettings _helperSettings;
        private readonly IMvxNavigationService _navigationService;
        
        public ErrorPageViewModel(
            IStatusBarService statusBarService,
            INetworkService networkService, 
            IMvxNavigationService navigationService, 
            IMvxLog mvxLog, IHelperSettings helperSettings) 
            : base(statusBarService, networkService, navigationService, mvxLog, false)
        {
            _helperSettings = helperSettings;
            _navigationService = navigationService;
        }
        
        public override void Prepare(bool parameter)
        {
            base.Prepare(parameter);
            // Stored for the view to read; nothing in this class uses it.
            SessionIssue = parameter;
        }
        
        public override void ViewAppearing()
        {
            base.ViewAppearing();
        }

        public IMvxCommand RetryCommand
        {
            get
            {
                return new MvxCommand(RetrySetupSession);
            }
        }

        async void RetrySetupSession()
        {
            // The dialog is resolved from the container on each call, and the step is skipped if
            // no provider or service is available.
            Mvx.IoCProvider?.Resolve<ILoadingDialogService>()?.Show(this);
            await EnsureSessionSetupComplete(true);
            Mvx.IoCProvider?.Resolve<ILoadingDialogService>()?.Hide(this);
            
            // An empty device key after the retry counts as failed setup, so the user stays here
            // to try again.
            if(!string.IsNullOrEmpty(_helperSettings.DeviceKey))
            {
                await _navigationService.Navigate<MasterDetailViewModel>();
            }
        }
    }
}
