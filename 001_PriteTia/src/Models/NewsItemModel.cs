/*
 * Bindable wrapper that prepares a NewsItem for display. The constructor writes HtmlContent into
 * the passed item itself, so the caller's object is changed, and stores an HTML-decoded headline.
 * FormattedDate is recomputed from the item's Date string on every read.
 */
using System;
using System.Net;
using MvvmCross.ViewModels;

namespace PriteTia.Models
{
    public class NewsItemModel : MvxNotifyPropertyChanged
    {
        private NewsItem _newsItem;
        private string _formattedHeadline;

        public NewsItemModel(NewsItem newsItem)
        {
            newsItem.HtmlContent = new Xamarin.Forms.HtmlWebViewSource { Html = newsItem.Content };

            _newsItem = newsItem;

            FormattedHeadline = WebUtility.HtmlDecode(newsItem.Headline);
        }

        public NewsItem NewsItem
        {
            get => _newsItem;
            set => SetProperty(ref _newsItem, value);
        }

        public Uri ImageUri => NewsItem.CoverImage.ImageUrl != "" ? new Uri(NewsItem.CoverImage.ImageUrl) : null;

        public bool ShowImage => NewsItem.CoverImage.ImageUrl != "";

        public string FormattedDate => FormatNewsItemDate();

        public string FormattedHeadline
        {
            get => _formattedHeadline;
            set => SetProperty(ref _formattedHeadline, value);
        }

        private string FormatNewsItemDate()
        {
            string formattedDate;
            // DateTime.Parse uses the current culture. The time of day is then dropped while the
            // Kind is kept, so only the calendar day counts.
            var newsDateTime = DateTime.Parse(NewsItem.Date);
            var newsDate = new DateTime(newsDateTime.Year, newsDateTime.Month, newsDateTime.Day, 0, 0, 0, newsDateTime.Kind);

            // Whole days between the item's calendar day and today's
            var newsItemDiff = DateTime.Today - newsDate;
            var roundedDays = System.Math.Round(newsItemDiff.TotalDays);

            // For example, an item dated three days before today gives 3 and the text "3 "
            // followed by Copy.DaysAgo. An item seven or more days old falls through to an
            // absolute date.
            if (roundedDays.Equals(0))
            {
                formattedDate = Copy.Today;
            }
            else if (roundedDays.Equals(1))
            {
                formattedDate = Copy.Yesterday;
            }
            else if (roundedDays <= 6)
            {
                formattedDate = $"{roundedDays} {Copy.DaysAgo}";
            }
            else
            {
                // Removes any periods, such as those some cultures put in abbreviated month names.
                formattedDate = newsDate.ToString("dd MMM yyyy").Replace(".", string.Empty);
            }

            return formattedDate;
        }
    }
}
