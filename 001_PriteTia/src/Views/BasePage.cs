/*
 * Keeps a property-change handler attached to the current view model and detached from any
 * replaced one, and logs an analytics event each time the page appears; derived pages override the
 * handler to react.
 */
using System.ComponentModel;

using Microsoft.AppCenter.Analytics;

using MvvmCross.Forms.Views;
using MvvmCross.ViewModels;

namespace PriteTia.Views
{
    public class BasePage<TViewModel> : MvxContentPage<TViewModel> where TViewModel : class, IMvxViewModel, INotifyPropertyChanged
    {
        TViewModel _lastViewModel;
        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            // Removed first, so setting the same model again does not attach the handler twice.
            this.ViewModel.PropertyChanged -= OnViewModelPropertyChanged;
            this.ViewModel.PropertyChanged += OnViewModelPropertyChanged;

            // A first or repeated assignment only records the model, while a different model means
            // the old one is unsubscribed so it no longer reaches this page.
            if (this._lastViewModel is null || this._lastViewModel == this.ViewModel)
            {
                this._lastViewModel = this.ViewModel;
            }
            else
            {
                this._lastViewModel.PropertyChanged -= OnViewModelPropertyChanged;
                this._lastViewModel = this.ViewModel;
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Uses the runtime type, so each derived page reports its own class name.
            Analytics.TrackEvent($"Showing {this.GetType().Name}");
        }
        protected virtual void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }
}
