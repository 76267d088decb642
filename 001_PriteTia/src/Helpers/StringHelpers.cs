using System;
using PriteTia.Models;
using Xamarin.Forms;

namespace PriteTia.Helpers
{
    public static class StringHelpers
    {
        /// <summary>
        /// A link can be opened only when it has an address.
        /// </summary>
        public static bool CanExecuteExternalLinkClicked(ExternalLink externalLink)
        {
            return !string.IsNullOrWhiteSpace(externalLink?.Url);
        }

        /// <summary>
        /// A history item can be opened only when it carries a URL.
        /// </summary>
        public static bool CanExecuteNotificationHistoryClicked(NotificationHistory notificationHistory)
        {
            return !string.IsNullOrWhiteSpace(notificationHistory?.MessageUrl);
        }

        /// <summary>
        /// Formats a date or a date range, e.g. "Sat 5 Mar 2022, 2:30 PM - 4:00 PM" for an event on
        /// one day, or "5 Mar 2022 - 7 Mar 2022" without times. Events show the day of the week and
        /// the times; includeTime adds the times to other dates.
        /// </summary>
        public static string GetDateString(DateTime start, DateTime end, bool isEvent = false, bool includeTime = false)
        {
            var dateFormat = isEvent ? "ddd d MMM yyyy" : "d MMM yyyy";
            var showTime = isEvent || includeTime;

            if (start.Date == end.Date)
            {
                var day = start.ToString(dateFormat);
                if (!showTime)
                {
                    return day;
                }

                return end > start
                    ? $"{day}, {start:h:mm tt} - {end:h:mm tt}"
                    : $"{day}, {start:h:mm tt}";
            }

            var format = showTime ? dateFormat + ", h:mm tt" : dateFormat;
            return $"{start.ToString(format)} - {end.ToString(format)}";
        }

        /// <summary>
        /// Upper-cases the text on Android, where buttons show capitals; other platforms keep it.
        /// </summary>
        public static string CapitalizeOnAndroid(this string text)
        {
            return Device.RuntimePlatform == Device.Android ? text?.ToUpper() : text;
        }

        /// <summary>
        /// Gives the colour as "#RRGGBB", the form the API uses for category colours.
        /// </summary>
        public static string ToHtmlColor(this Color color)
        {
            return $"#{(int)Math.Round(color.R * 255):X2}{(int)Math.Round(color.G * 255):X2}{(int)Math.Round(color.B * 255):X2}";
        }
    }
}
