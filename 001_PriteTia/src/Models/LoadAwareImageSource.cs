using System.Windows.Input;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using PriteTia.Interfaces;
using Xamarin.Forms;

namespace PriteTia.Models
{
    /// <summary>
    /// An image of the bottom sheet gallery that is loading until its image view runs
    /// FinishCommand.
    /// </summary>
    public class LoadAwareImageSource : MvxNotifyPropertyChanged, ILoadAware
    {
        private bool _isLoading = true;

        public LoadAwareImageSource(ImageSource imageSource)
        {
            ImageSource = imageSource;
            FinishCommand = new MvxCommand(() => IsLoading = false);
        }

        public ImageSource ImageSource { get; }

        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        public ICommand FinishCommand { get; }
    }
}
