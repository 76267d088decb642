using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PriteTia.Helpers;
using PriteTia.Helpers.Analytics;
using PriteTia.Models;
using PriteTia.Theme;
using PriteTia.Theme.Base;
using PriteTia.ViewModels;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Messaging;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.GoogleMaps;
using PriteTia.Behaviours;
using PriteTia.Helpers.Extensions;

namespace PriteTia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportPage : BasePage<ReportPageViewModel>
    {
        object lockObject = new object();
        public ReportPage()
        {
            InitializeComponent();
            ThePage.Title = _viewModel.Title;

            // allows entering entry/editors but makes it so user cannot edit
            LocationReportEditor.SetToReadOnly();
            CommentsReportEditor.SetToReadOnly();
            NameReportEntry.SetToReadOnly();
            EmailReportEntry.SetToReadOnly();
            PhoneNumberEntry.SetToReadOnly();


            // Records this page as the previous page for App.
            App.PreviousPageName = "ReportPage";
            PopulateReport();
        }

        void PopulateReport()
        {
            List<Image> images = new List<Image>();
            // The location shown is the last known device position from LocationRecord, not a
            // value read from the report.
            var lat = LocationRecord.LastKnownLatitude;
            var lon = LocationRecord.LastKnownLongitude;
            images.Add(AddPhoto(_viewModel.Report.PhotoFilepath1));
            images.Add(AddPhoto(_viewModel.Report.PhotoFilepath2));
            images.Add(AddPhoto(_viewModel.Report.PhotoFilepath3));
            LocationReportEditor.Text =  lat.ToString() + ", " + lon.ToString();

            LocationReportEditor.SetToReadOnly();
            CommentsReportEditor.SetToReadOnly();
            NameReportEntry.SetToReadOnly();
            EmailReportEntry.SetToReadOnly();
            PhoneNumberEntry.SetToReadOnly();

            foreach (var image in images)
			{
				// A null entry means that photo slot had no usable path, so it gets no tap
				// handler.
				if (image != null)
				{
					var tapGestureRecognizer = new TapGestureRecognizer();
					tapGestureRecognizer.Tapped += (s, e) =>
					{
						// Builds fresh Image instances for the detail page rather than reusing the
						// ones already placed in PhotoContainer.
						var photos = new List<Image>() {
							GetPhoto(_viewModel.Report.PhotoFilepath1),
							GetPhoto(_viewModel.Report.PhotoFilepath2),
							GetPhoto(_viewModel.Report.PhotoFilepath3)
						}.Where(p => p != null).ToList();

						// Indexes only the non-null images so the position lines up with the
						// filtered photos list; both lists keep the order of PhotoFilepath1, 2, 3.
						// With only paths 1 and 3 set, tapping the second shown image gives index
						// 1.
						var index = images.Where(p => p != null).ToList().IndexOf(s as Image);

						Navigation.PushModalAsync(new PhotoDetailsPage(photos, index));
					};
					((Image)image).GestureRecognizers.Add(tapGestureRecognizer);
				}
			}
        }

        /// <summary>
        /// Returns null when filepath is null or empty, or when loading throws, so the caller must
        /// skip nulls. A new Image is only added to PhotoContainer when no image is passed in; a
        /// passed-in image just gets its source replaced.
        /// </summary>
        private Image AddPhoto(string filepath, Image image = null)
        {
            Image result = image;
            if (!string.IsNullOrEmpty(filepath))
            {
                try
                {
                    var fileSource = FileImageSource.FromFile(filepath);
                    if (result == null)
                    {
                        result = new Image()
                        {
                            Source = fileSource
                        };
                        PhotoContainer.Children.Add(result);
                    }
                    else
                    {
                        result.Source = fileSource;
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine($"Failed to add Photo from path {filepath}");
                }
            }
            return result;
        }

        private Image GetPhoto(string filepath)
        {
            Image result = null;
            lock (lockObject)
            {
                if (!string.IsNullOrEmpty(filepath))
                {
                    // Paths starting with http (any case) load from a URI, so remote photos open
                    // in the detail view even though AddPhoto always treats the path as a file.
                    if (filepath.StartsWith("http", StringComparison.CurrentCultureIgnoreCase))
                    {
                        result = new Image()
                        {
                            Source = ImageSource.FromUri(new Uri(filepath))
                        };
                    }
                    else
                    {
                        try
                        {
                            result = new Image()
                            {
                                Source = FileImageSource.FromFile(filepath)
                            };
                        }
                        catch (Exception ex)
                        {
                            Debug.WriteLine($"Failed to add Photo from path {filepath}");
                        }
                    }
                }
                return result;
            }
        }
    }
}
