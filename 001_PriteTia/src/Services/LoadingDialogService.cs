/*
 * Shows and hides the shared loading dialog with a black mask and mirrors the state onto an
 * optional ILoadAware's IsLoading flag. HideCalled is false after Show and true after Hide, so
 * callers can tell whether a shown dialog was already dismissed.
 */
using Acr.UserDialogs;
using PriteTia.Interfaces;

namespace PriteTia.Services
{
    public class LoadingDialogService : ILoadingDialogService
    {
        private readonly IUserDialogs _userDialogs;

        public LoadingDialogService(IUserDialogs userDialogs)
        {
            _userDialogs = userDialogs;
        }

        public bool HideCalled { get; private set; }

        public void Hide(ILoadAware loadAware)
        {
            if (loadAware is not null)
            {
                loadAware.IsLoading = false;
            }

            _userDialogs.HideLoading();
            HideCalled = true;
        }

        public void Show(ILoadAware loadAware)
        {
            HideCalled = false;
            if (loadAware is not null)
            {
                loadAware.IsLoading = true;
            }

            _userDialogs.ShowLoading(Copy.Loading, MaskType.Black);
        }
    }
}
