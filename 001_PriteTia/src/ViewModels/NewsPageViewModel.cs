/*
 * Loads the news article list from the API, sorts it with the latest date first, and exposes each
 * article wrapped in a NewsItemModel for the list. Initialize does the first load. ViewAppearing
 * loads again only when no load is running and the list is null or empty, for example after a
 * failed first attempt. Selecting a list item navigates to NewsDetailPageViewModel with that item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AppCenter.Analytics;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using PriteTia.Interfaces;
using PriteTia.Models;

namespace PriteTia.ViewModels
{
	public class NewsPageViewModel : MvxReactiveViewModel
    {
		readonly IApiService _apiService;
		readonly ILoadingDialogService _loadingDialogService;
		readonly IMvxLog _mvxLog;
		private readonly IMvxNavigationService _navigationService;
		bool loadingNewsArticles;
		IEnumerable<NewsItemModel> _newsItemViewModels;
		NewsItemModel _newsItemModel;

		public NewsPageViewModel(IApiService apiService, ILoadingDialogService loadingDialogService, IStatusBarService statusBarService, INetworkService networkService, IMvxNavigationService navigationService, IMvxLog mvxLog) : base(statusBarService, networkService, navigationService, mvxLog)
		{
			_apiService = apiService;
			_loadingDialogService = loadingDialogService;
			_mvxLog = mvxLog;
			_navigationService = navigationService;
		}


		public override async Task Initialize()
		{
			await base.Initialize();
			await LoadNewsItems();
		}

		async Task LoadNewsItems()
		{
			// The dialog is shown with this view model as its key; the matching Hide(this) runs
			// after the catch on both success and failure.
			_loadingDialogService.Show(this);
			// Set before the first await, so an appearance during the load sees the flag and does
			// not start a second one.
			loadingNewsArticles = true;

			try
			{
				var allArticles = await _apiService.GetNewsItems();
				// Each Date string is parsed with DateTime.Parse. If any of them fails to parse,
				// the exception is logged below and NewsItemViewModels keeps its previous value.
				allArticles = allArticles.OrderByDescending(o => DateTime.Parse(o.Date)).ToList();
				// Select is lazy, so each enumeration of the property, such as the Any() check in
				// ViewAppearing, builds new NewsItemModel wrappers.
				NewsItemViewModels = allArticles.Select(item => new NewsItemModel(item));
			}
			catch (Exception e)
			{
				_mvxLog.ErrorException("News list load failed", e);
			}

			loadingNewsArticles = false;
			_loadingDialogService.Hide(this);
		}

		public override void ViewAppearing()
		{
			base.ViewAppearing();

			// Example: a first load that failed leaves the list null, so the next appearance loads
			// again. A list with items never reloads here.
			if (!loadingNewsArticles && (NewsItemViewModels == null || !NewsItemViewModels.Any()))
			{
				// Not awaited, so ViewAppearing returns while the load runs.
				LoadNewsItems();
			}
		}

		public IEnumerable<NewsItemModel> NewsItemViewModels
		{
			get => _newsItemViewModels; 
			set => Set(ref _newsItemViewModels, value);
		}

		public NewsItemModel NewsItemModel
		{
			get => _newsItemModel;
			// Bound to the list selection. A non-null value starts navigation without awaiting it,
			// then clears the backing field and raises a change so the selection resets and the
			// same item can be tapped again.
			set
			{
				Set(ref _newsItemModel, value);

				if (value != null)
				{
					NewsItemClickedCommand.ExecuteAsync(value);
					_newsItemModel = null;
					RaisePropertyChanged(() => NewsItemModel);
				}
			}
		}
		public IMvxAsyncCommand<NewsItemModel> NewsItemClickedCommand
		{
			get
			{
				return new MvxAsyncCommand<NewsItemModel>(async (NewsItemModel selected) =>
				{
					await NavigateImpl(() => _navigationService.Navigate<NewsDetailPageViewModel, NewsItemModel>(selected));
				});
			}
		}
	}
}
