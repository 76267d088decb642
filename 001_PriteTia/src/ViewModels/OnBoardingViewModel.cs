/*
 * Drives a paged onboarding carousel and the two ways of leaving it. Position indexes a fixed list
 * of four pages, and the skip, next and previous commands move it while keeping it within the
 * list's bounds. Each change to Position also refreshes CanSkip, so bound controls can hide
 * skipping on the final address page. Both exit commands mark onboarding as viewed and await
 * session set-up. They then go to an error page if no device key exists, or else to their own next
 * page.
 */
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using PriteTia.Helpers;
using PriteTia.Interfaces;
using PriteTia.Models;
using System;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using Xamarin.Forms;

namespace PriteTia.ViewModels
{
    public class OnBoardingViewModel : BaseViewModel
    {
        private readonly IHelperSettings _helperSettings;
        private readonly IMvxNavigationService _navigationService;
        private ObservableCollection<OnBoardingItemModel> _items;
        /// <summary>
        /// Zero-based index of the page on screen; the commands keep it between 0 and Items.Count -
        /// 1.
        /// </summary>
        private int _position;

        public OnBoardingViewModel(IHelperSettings helperSettings,
            IStatusBarService statusBarService,
            INetworkService networkService,
            IMvxNavigationService navigationService,
            IMvxLog mvxLog) : base(statusBarService, networkService, navigationService, mvxLog)
        {
            _helperSettings = helperSettings;
            _navigationService = navigationService;

            Position = 0;

            // Pages appear in this order; the fourth sets IsAddress and has no title, message or
            // icon, so it closes the sequence. Icon codes are looked up by key in
            // Application.Current.Resources when the view model is built.
            Items = new MvxObservableCollection<OnBoardingItemModel>
            {
                new OnBoardingItemModel
                {
                    Title = Copy.Onboard1Title,
                    Message = Copy.Onboard1Msg,
                    ImageResourceName = "onboarding_1.png",
                    IconCode = Application.Current.Resources["Events"].ToString()
                },
                new OnBoardingItemModel
                {
                    Title = Copy.Onboard2Title,
                    Message = Copy.Onboard2Msg,
                    ImageResourceName = "onboarding_2.png",
                    IconCode = Application.Current.Resources["Location"].ToString()
                },
                new OnBoardingItemModel
                {
                    Title = Copy.Onboard3Title,
                    Message = Copy.Onboard3Msg,
                    ImageResourceName = "onboarding_3.png",
                    IconCode = Application.Current.Resources["YourSay"].ToString()
                },
                new OnBoardingItemModel
                {
                    IsAddress = true,
                    ImageResourceName = "onboarding_home.png"
                },
            };

            IsOfflineNeeded = false;
        }

        /// <summary>
        /// The resource is stored as OnPlatform&lt;Color&gt;; casting through it yields the value
        /// for the running platform.
        /// </summary>
        protected override Color StatusBarColor => (Color)(OnPlatform<Color>)ResourceHelper.GetResourceValue("DefaultBackgroundColor");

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
                // CanSkip is computed from Position and has no setter of its own, so without this
                // call bound views would keep showing the old skip state.
                RaisePropertyChanged(() => CanSkip);
            }
        }

        /// <summary>
        /// With four items the last index is 3: Position 2 gives true, Position 3 gives false.
        /// </summary>
        public bool CanSkip => Position < Items.Count - 1;

        /// <summary>
        /// Jumps straight to the address page; the Position setter then turns CanSkip false.
        /// </summary>
        public IMvxCommand SkipCommand => new MvxCommand(() => Position = Items.Count - 1);

        public IMvxCommand NextCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    // Stops at the last page; with four items, Position 3 stays 3 instead of
                    // running past the list.
                    if (Position < Items.Count - 1)
                    {
                        Position++;
                    }
                });
            }
        }

        /// <summary>
        /// Steps back one page; the first page stays put.
        /// </summary>
        public IMvxCommand PreviousCommand => new MvxCommand(() => Position = Math.Max(0, Position - 1));

        public IMvxAsyncCommand SetHomeAddressCommand
        {
            get
            {
                return new MvxAsyncCommand(async () =>
                {
                    // Set before awaiting session set-up, so the flag remains set even when the
                    // flow ends on the error page.
                    _helperSettings.OnboardingViewed = true;

                    await EnsureSessionSetupComplete(false);

                    // After set-up, an empty device key sends the user to the error page, passing
                    // true, via NavigateImpl. Otherwise the address entry page opens with (false,
                    // null, false).
                    if (string.IsNullOrEmpty(_helperSettings.DeviceKey))
                    {
                        await NavigateImpl(async () =>
                        {
                            await _navigationService.Navigate<ErrorPageViewModel, bool>(true);
                        });
                    }
                    else
                    {
                        await _navigationService.Navigate<EnterHomeAddressPageViewModel, (bool, Address, bool)>((false, null, false));
                    }
                });
            }
        }

        public IMvxAsyncCommand ContinueCommand
        {
            get
            {
                return new MvxAsyncCommand(async () =>
                {
                    // Same sequence as SetHomeAddressCommand. The only difference is the success
                    // destination: notification settings, opened with (true, false).
                    _helperSettings.OnboardingViewed = true;

                    await EnsureSessionSetupComplete(false);

                    if (string.IsNullOrEmpty(_helperSettings.DeviceKey))
                    {
                        await NavigateImpl(async () =>
                        {
                            await _navigationService.Navigate<ErrorPageViewModel, bool>(true);
                        });
                    }
                    else
                    {
                        await _navigationService.Navigate<NotificationsSettingsPageViewModel, (bool, bool)>((true, false));
                    }
                });
            }
        }
    }
}
