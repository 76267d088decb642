/*
 * Shows an event's details and turns the view model's dialog requests into alerts. When the view
 * model is set, the page binds its DialogInteraction property to the view model's. Each request
 * then shows an alert about 100 ms later on the main thread and runs the request's callback once
 * the alert is closed. Image height follows width.
 */
using System;
using System.CodeDom.Compiler;
using System.Linq.Expressions;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.ViewModels;
using PriteTia.Interaction;
using PriteTia.ViewModels;
using Xamarin.Forms;
using MvvmCross.Logging;
using Xamarin.Forms.Xaml;

namespace PriteTia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EventDetailsPage : BasePage<EventDetailsViewModel>
    {
        #region Backing values

        IMvxInteraction<DialogInteraction> _dialogInteraction;

        #endregion

        public EventDetailsPage()
        {
            InitializeComponent();
        }

        public IMvxInteraction<DialogInteraction> DialogInteraction
        {
            get => _dialogInteraction;
            set
            {
                // Unsubscribes from the previous interaction first, so a replaced interaction no
                // longer opens alerts on this page.
                if (_dialogInteraction != null)
                    _dialogInteraction.Requested -= OnDialogRequested;

                _dialogInteraction = value;
                _dialogInteraction.Requested += OnDialogRequested;
            }
        }

        void OnDialogRequested(object sender, MvxValueEventArgs<DialogInteraction> eventArgs)
        {
            var dialogParams = eventArgs.Value;

            //We have to do this on the main thread.  Dispatch to the device's main thread.                    
            Device.StartTimer(TimeSpan.FromMilliseconds(100), () =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert(dialogParams.Title, dialogParams.Message, dialogParams.ButtonText);

                    //After the dialog executes, indicate to the VM that any callback code can execute
                    dialogParams.Callback?.Invoke();
                });
                // Returning false stops the timer, so each request runs the alert once.
                return false;
            });
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();

            // Use BindingContext Set, Bind To an Element
            var set = this.CreateBindingSet<EventDetailsPage, EventDetailsViewModel>();

            // One-way binding pushes each view model value through the DialogInteraction setter,
            // which moves the Requested subscription.
            set.Bind(this).For(view => view.DialogInteraction).To(viewModel => viewModel.DialogInteraction).OneWay();
            set.Apply();
        }

        void Image_OnSizeChanged(object sender, EventArgs e)
        {
            var view = sender as VisualElement;
            if (view != null)
            {
                // Keeps the image at the view model's aspect ratio, for example width 300 with
                // ratio 0.5 requests height 150.
                view.HeightRequest = view.Width * ViewModel.AspectRatio;
                Mvx.IoCProvider.Resolve<IMvxLog>().Debug($"-------------> {view.Width} x {view.Height}");
            }
        }

        protected override void OnDisappearing() {
            base.OnDisappearing();
            // Drops the page's reference to the web view when the page leaves the screen.
            EventDescriptionWebView = null;
        }
    }
}
