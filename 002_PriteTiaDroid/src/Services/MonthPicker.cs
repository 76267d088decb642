using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using PriteTia.Interfaces;

namespace PriteTia.Droid.Services
{
    /// <summary>
    /// Asks for a month, then for a year from currentYear - 10 to currentYear + 10, each in a
    /// dialog titled with the current value. Cancelling either dialog leaves the date as it was.
    /// </summary>
    public class MonthPicker : IMonthPickerService
    {
        private readonly IUserDialogs _userDialogs;

        public MonthPicker(IUserDialogs userDialogs)
        {
            _userDialogs = userDialogs;
        }

        /// <summary>
        /// currentMonth is 1-12, as DateTime.Month gives it.
        /// The callback runs on a background thread.
        /// </summary>
        public void GetMonth(int currentMonth, int currentYear, Action<DateTime> callback)
        {
            Task.Run(async () =>
            {
                var months = DateTimeFormatInfo.CurrentInfo.MonthNames.Take(12).ToArray();
                var month = await _userDialogs.ActionSheetAsync(months[currentMonth - 1], Copy.Cancel, null, null, months);
                if (!months.Contains(month))
                    return;

                var years = Enumerable.Range(currentYear - 10, 21).Select(y => y.ToString()).ToArray();
                var year = await _userDialogs.ActionSheetAsync(currentYear.ToString(), Copy.Cancel, null, null, years);
                if (!years.Contains(year))
                    return;

                callback(new DateTime(int.Parse(year), Array.IndexOf(months, month) + 1, 1));
            });
        }
    }
}
