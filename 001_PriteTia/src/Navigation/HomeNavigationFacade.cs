/*
 * Decides the home route: MyPlacePageViewModel once a home address is saved, otherwise
 * MasterDetailViewModel.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using PriteTia.Interfaces;
using PriteTia.ViewModels;

namespace PriteTia.Navigation
{
    public class HomeNavigationFacade : IMvxNavigationFacade
    {
        private readonly IHelperSettings _helperSettings;

        public HomeNavigationFacade(IHelperSettings helperSettings)
        {
            _helperSettings = helperSettings;
        }

        public Task<MvxViewModelRequest> BuildViewModelRequest(string url, IDictionary<string, string> currentParameters)
        {
            // The choice rests only on HomeAddressSet, read each time a request is built, and both
            // bundles are empty.
            return Task.FromResult(new MvxViewModelRequest(_helperSettings.HomeAddressSet ? typeof(MyPlacePageViewModel) : typeof(MasterDetailViewModel), new MvxBundle(), new MvxBundle()));
        }
    }
}
