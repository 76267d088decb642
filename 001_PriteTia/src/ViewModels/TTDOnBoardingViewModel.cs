/*
 * Drives a two-page introduction to Things to do. Items holds the fixed pages, and Position is the
 * current page index. NextCommand steps forward, stopping at the last page, and CanSkip is true
 * only before that page. ContinueCommand runs inside the base NavigateImpl. It records
 * TTDOnboardingViewed, closes this view model, then navigates to ThingsToDoViewModel.
 */
using System.Collections.ObjectModel;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using PriteTia.Interfaces;
using PriteTia.Models;

namespace PriteTia.ViewModels
{
    /// <summary>
    /// Introduction shown before Things to do is first opened. Skip and Continue both mark it as
    /// seen and go on to Things to do in its place.
    /// </summary>
    public class TTDOnBoardingViewModel : BaseViewModel
    {
        private readonly IHelperSettings _helperSettings;
        private readonly IMvxNavigationService _navigationService;
        private ObservableCollection<OnBoardingItemModel> _items;
        private int _position;

        public TTDOnBoardingViewModel(IHelperSettings helperSettings, IStatusBarService statusBarService, INetworkService networkService, IMvxNavigationService navigationService, IMvxLog mvxLog) : base(statusBarService, networkService, navigationService, mvxLog)
        {
            _helperSettings = helperSettings;
            _navigationService = navigationService;

            // The list is fixed at construction. CanSkip and NextCommand use its Count, so adding
            // a page moves the last index automatically.
            Items = new MvxObservableCollection<OnBoardingItemModel>
            {
                new OnBoardingItemModel
                {
                    Title = Copy.TTDOnboard1Title,
                    Message = Copy.TTDOnboard1Msg,
                    ImageResourceName = "ttd_onboarding_1.png"
                },
                new OnBoardingItemModel
                {
                    Title = Copy.TTDOnboard2Title,
                    Message = Copy.TTDOnboard2Msg,
                    ImageResourceName = "ttd_onboarding_2.png"
                }
            };
        }

        public ObservableCollection<OnBoardingItemModel> Items
        {
            get => _items;
            set => Set(ref _items, value);
        }

        public int Position
        {
            get => _position;
            set
            {
                Set(ref _position, value);
                // CanSkip is computed from Position, so its change has to be raised by hand on
                // every set.
                RaisePropertyChanged(() => CanSkip);
            }
        }

        /// <summary>
        /// With two items: Position 0 gives 0 &lt; 1, true; Position 1 gives 1 &lt; 1, false.
        /// </summary>
        public bool CanSkip => Position < Items.Count - 1;

        public IMvxCommand NextCommand => new MvxCommand(() =>
        {
            // On the last page this does nothing, so Position never goes past Count - 1.
            if (Position < Items.Count - 1)
            {
                Position++;
            }
        });

        public IMvxAsyncCommand ContinueCommand => new MvxAsyncCommand(() => NavigateImpl(async () =>
        {
            // The flag is stored before navigating. Close runs before Navigate, so Things to do
            // opens after this view model has been closed.
            _helperSettings.TTDOnboardingViewed = true;
            await _navigationService.Close(this, null);
            await _navigationService.Navigate<ThingsToDoViewModel>();
        }));
    }
}
