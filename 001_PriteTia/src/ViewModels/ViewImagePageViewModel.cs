/*
 * Holds the report photos and the index being shown for an image viewer page. Prepare copies the
 * navigation parameter into Images and Position, and both raise change notifications through Set.
 * RemoveImageCommand closes the page with the current Position as the index to delete.
 */
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using PriteTia.Interfaces;
using PriteTia.Models;
using Xamarin.Forms;

namespace PriteTia.ViewModels
{
    /// <summary>
    /// Shows the report photos, starting at the chosen one. Removing closes with the shown photo's
    /// index; going back closes with no result.
    /// </summary>
    public class ViewImagePageViewModel : BaseViewModel<ViewImageModel, ViewImageResultModel>
    {
        private readonly IMvxNavigationService _navigationService;
        private ImageSource[] _images;
        private int _position;

        public ViewImagePageViewModel(IStatusBarService statusBarService, INetworkService networkService, IMvxNavigationService navigationService, IMvxLog mvxLog) : base(statusBarService, networkService, navigationService, mvxLog)
        {
            _navigationService = navigationService;
        }

        public ImageSource[] Images
        {
            get => _images;
            set => Set(ref _images, value);
        }

        public int Position
        {
            get => _position;
            set => Set(ref _position, value);
        }

        public override void Prepare(ViewImageModel parameter)
        {
            Images = parameter.Images;
            Position = parameter.SelectedIndex;
        }

        /// <summary>
        /// A new command is built each time this property is read. It reads Position when it runs,
        /// so the index returned can differ from the SelectedIndex set in Prepare if Position has
        /// changed since.
        /// </summary>
        public IMvxAsyncCommand RemoveImageCommand => new MvxAsyncCommand(() =>
            _navigationService.Close(this, new ViewImageResultModel { ShouldDeleteImage = true, DeleteImageIndex = Position }));
    }
}
