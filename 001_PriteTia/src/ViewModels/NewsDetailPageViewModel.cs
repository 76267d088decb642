/*
 * Shows one news article received through navigation, lets the user share it through the platform
 * share sheet, and hands links tapped inside the article's web view to the URL service. Prepare
 * stores the navigation parameter in NewsItemModel, which NewsDescription and the share request
 * both read. Each appearance publishes a NavigatingExternallyMessage with NavigationStarted false,
 * and a share publishes one with NavigationStarted true before the sheet opens.
 */
using System;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using Microsoft.AppCenter.Analytics;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using PriteTia.Interfaces;
using PriteTia.Models;
using PriteTia.Messages;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PriteTia.ViewModels
{
	public class NewsDetailPageViewModel : BaseViewModel<NewsItemModel, object>
	{
		readonly IUrlService _urlService;
		readonly IMvxMessenger _messenger;
		NewsItemModel _newsItemModel;

		public NewsDetailPageViewModel(IUrlService urlService, IStatusBarService statusBarService, INetworkService networkService, IMvxMessenger messenger, IMvxNavigationService navigationService, IMvxLog mvxLog) : base(statusBarService, networkService, navigationService, mvxLog, true)
		{
			_urlService = urlService;
			_messenger = messenger;
		}

		/// <summary>
		/// Runs before the view is shown; setting the property through Set raises its change
		/// notification for the bindings.
		/// </summary>
		public override void Prepare(NewsItemModel parameter)
		{
			base.Prepare(parameter);
			NewsItemModel = parameter;
		}

		public override void ViewAppearing()
		{
			base.ViewAppearing();
			// Runs on every appearance, including a return from the share sheet, so subscribers
			// get the false flag after each trip out.
			_messenger.Publish(new NavigatingExternallyMessage(this)
			{
				NavigationStarted = false
			});
		}

		/// <summary>
		/// On iOS the title is an empty string; other platforms show Copy.CouncilNews.
		/// </summary>
		public string Title => Device.RuntimePlatform == Device.iOS ? "" : Copy.CouncilNews;

		public NewsItemModel NewsItemModel
		{
			get => _newsItemModel;
			set => Set(ref _newsItemModel, value);
		}

		/// <summary>
		/// Each read builds a new command.
		/// </summary>
		public IMvxAsyncCommand ShareToolbarCommand => new MvxAsyncCommand(ShareToolbarSelected);

		private async Task ShareToolbarSelected()
		{
			// Any exception, such as a null NewsItemModel or MainPage, ends the command without
			// showing anything.
			try
			{
				var currentAppWidth = Application.Current.MainPage.Width;
				var navBarHeight = App.NavigationBarHeight;
				// Only iPad-style iOS devices get bounds: a zero-size rectangle at (app width,
				// navigation bar height), for example (1024, 50), which anchors the share popover.
				// Other devices get Rectangle.Empty.
				var shareRequest = new ShareTextRequest
				{
					Text = NewsItemModel.NewsItem.Headline,
					Subject = Copy.ShareArticle,
					Title = Copy.ShareArticle,
					Uri = NewsItemModel.NewsItem.ShareUrl,
					PresentationSourceBounds = DeviceInfo.Platform == DevicePlatform.iOS && DeviceInfo.Idiom == DeviceIdiom.Tablet ? new System.Drawing.Rectangle((int)currentAppWidth, navBarHeight, 0, 0) : System.Drawing.Rectangle.Empty
				};

				// Published before the share is awaited, so subscribers hear that the app is being
				// left before the sheet appears.
				_messenger.Publish(new NavigatingExternallyMessage(this)
				{
					NavigationStarted = true
				}); //Navigation away from app

				await Share.RequestAsync(shareRequest);

			}
			catch (Exception)
			{
			}
		}

		public Func<String, Boolean> OnWebViewNavigation
		{
			get
			{
				// The web view gets HandleUrlOpen's boolean result for each URL it is about to
				// open.
				return (url) => _urlService.HandleUrlOpen(url);
			}
		}

		public string NewsDescription
		{
			get
			{
				// Null-conditional access yields null when no article has been prepared yet.
				return NewsItemModel?.NewsItem?.Content;
			}
		}
	}
}
