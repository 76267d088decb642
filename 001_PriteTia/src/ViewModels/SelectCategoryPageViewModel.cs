/*
 * Lists the report-a-problem categories, lets the user pick one and hands the choice back to the
 * page that opened this one. Prepare has to run first: it fills Categories from the passed model
 * and checks the entry whose Id matches the model's selected Id. A tap on a row (SelectedCategory)
 * or the done button closes the page with a result carrying the chosen label and Id. The heading
 * command dials a number supplied by the view.
 */
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using PriteTia.Interfaces;
using PriteTia.Models;
using Plugin.Messaging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Command = Xamarin.Forms.Command;

namespace PriteTia.ViewModels
{
    public class SelectCategoryPageViewModel : BaseViewModel<SelectCategoryPageModel, SelectCategoryPageResultModel>
    {
        private readonly IPhoneCallTask _phoneCallTask;
        private readonly IMvxNavigationService _navigationService;

        public List<CategoryWrapper> Categories { get; } = new List<CategoryWrapper>();

        public SelectCategoryPageViewModel(IPhoneCallTask phoneCallTask, IStatusBarService statusBarService, INetworkService networkService, IMvxNavigationService navigationService, IMvxLog mvxLog) : base(statusBarService, networkService, navigationService, mvxLog)
        {
            _phoneCallTask = phoneCallTask;
            _navigationService = navigationService;
        }

        /// <summary>
        /// Checks the chosen category, unchecks the others and closes the page with the choice
        /// </summary>
        public CategoryWrapper SelectedCategory
        {
            // Always reads as null, so a bound list never keeps a selected row.
            get => null;
            set
            {
                // A null value, such as a cleared selection, leaves the checks alone and keeps the
                // page open.
                if (value == null)
                    return;

                // Matching is by Id, not by reference: with Ids 1, 2 and 3 and a tap on 2, only
                // the wrapper with Id 2 ends up checked.
                foreach (var wrapper in Categories)
                    wrapper.IsChecked = wrapper.Category.Id == value.Category.Id;

                SelectCategoryPageResultModel result = new SelectCategoryPageResultModel() { SelectedCategoryLabel = value.Category.Label, SelectedCategoryId = value.Category.Id, IsCategory = false };
                RaisePropertyChanged(() => SelectedCategory);
                _navigationService.Close(this, result);
            }
        }

        public override void Prepare(SelectCategoryPageModel model)
        {
            // Each category gets a wrapper that is checked when its Id equals SelectedCategoryId;
            // if no Id matches, nothing starts checked.
            Categories.AddRange(model.ReportAProblemCategories.Select(rapCategory => new CategoryWrapper(rapCategory, rapCategory.Id == model.SelectedCategoryId)));
        }

        public IMvxAsyncCommand DoneButtonCommand => new MvxAsyncCommand(async () =>
        {
            // With no category checked the page closes with no result, as a cancel does; it still
            // throws when more than one is checked.
            CategoryWrapper item = Categories.SingleOrDefault(m => m.IsChecked == true);
            SelectCategoryPageResultModel result = item == null ? null : new SelectCategoryPageResultModel() { SelectedCategoryLabel = item.Category.Label, SelectedCategoryId = item.Category.Id, IsCategory = false };
            await _navigationService.Close(this, result);
            return;
        });

        public ICommand HeadingTappedCommand => new Command((phoneNumber) =>
        {
        // The view passes the number as an object, and null or empty text ends the command without
        // dialing.
        if (string.IsNullOrEmpty(phoneNumber?.ToString()))
            return;

        // On a device that can't place calls, the tap does nothing.
        if (_phoneCallTask.CanMakePhoneCall)
            _phoneCallTask.MakePhoneCall(phoneNumber.ToString());
        return;
        });
    }
}
