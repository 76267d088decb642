using PriteTia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.ComponentModel;

namespace PriteTia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PublicEventsPage : BasePage<PublicEventsPageViewModel>
    {
        public double FeatureImageHeightRequest
        {
            get => (double)GetValue(FeatureImageHeightRequestProperty);
            set => SetValue(FeatureImageHeightRequestProperty, value);
        }

        /// <summary>
        /// Only iOS insets the list from the left edge.
        /// </summary>
        private readonly double _listViewLeftMargin = Device.RuntimePlatform == Device.iOS ? 10 : 0;

        public PublicEventsPage()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception)
            {
            }

            SizeChanged += OnSizeChanged;
        }

        protected override void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModel.SearchActive))
            {
                if (ViewModel.SearchActive)
                {
                    searchBarEvents?.Focus();
                }
                else
                {
                    searchBarEvents?.Unfocus();

                    if (searchBarEvents != null)
                    {
                        // Clearing the text raises TextChanged, which empties the results when any
                        // are present.
                        searchBarEvents.Text = string.Empty;
                    }
                }
            }

            if (e.PropertyName == nameof(ViewModel.FeaturedEventModel))
            {
                if (ViewModel.SearchActive)
                {
                    // While search is active, the list is pushed down by the search bar's
                    // requested height so the bar does not cover the first rows.
                    ListViewEvents.Margin = new Thickness(_listViewLeftMargin, searchBarEvents.HeightRequest, 0, 0);
                }
                else
                {
                    ListViewEvents.Margin = new Thickness(_listViewLeftMargin, 0, 0, 0);
                }

                SetFeatureImageHeightRequest();

                ScrollToTop();
            }
        }

        private void SetFeatureImageHeightRequest()
        {
            if (ViewModel?.FeaturedEventModel?.EventSummary?.CoverImage != null)
            {
                double screenSizeWidth = 0;

                if (Device.RuntimePlatform == Device.Android)
                {
                    screenSizeWidth = Application.Current.MainPage.Width;
                }
                else if (Device.RuntimePlatform == Device.iOS)
                {
                    screenSizeWidth = Device.Info.ScaledScreenSize.Width;
                }

                // The height is derived from the width times the cover's aspect ratio, less 15 for
                // the side inset; e.g. a width of 375 and a ratio of 0.5 gives (375 - 15) * 0.5 =
                // 180. On platforms other than Android and iOS the width stays 0, so the result is
                // negative.
                FeatureImageHeightRequest = (screenSizeWidth - 15) * ViewModel.FeaturedEventModel.EventSummary.CoverImage.AspectRatio;
            }
        }

        /// <summary>
        /// A size change alters the screen width, so the image height is recomputed and the list
        /// returns to the top.
        /// </summary>
        private void OnSizeChanged(object sender, EventArgs e)
        {
            SetFeatureImageHeightRequest();
            ScrollToTop();
        }

        private void ScrollToTop()
        {
            if (ViewModel.ResultEvents != null)
            {
                ListViewEvents.ScrollToTop();
            }
        }

        private void SearchBarEvents_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Results are cleared only when the text becomes blank and there is something to
            // clear.
            if (ViewModel.ResultEvents?.Count > 0 && string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                ViewModel.ClearEvents();
            }
        }
    }
}
