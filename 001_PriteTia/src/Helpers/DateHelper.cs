using System;
using PriteTia.Interfaces;

namespace PriteTia.Helpers
{
    /// <summary>
    /// The span of a month shown on the events page.
    /// </summary>
    public class DateHelper : IDateHelper
    {
        /// <summary>
        /// The first day of the date's month at 00:00, or today when that month is the current one,
        /// since past days are not shown.
        /// </summary>
        public DateTime GenerateStartTimeForDate(DateTime today, DateTime date)
        {
            var start = new DateTime(date.Year, date.Month, 1);
            return today.Year == date.Year && today.Month == date.Month ? today.Date : start;
        }

        /// <summary>
        /// The end of the last day of the date's month, so events on that day are kept.
        /// </summary>
        public DateTime GenerateEndTimeForDate(DateTime today, DateTime date)
        {
            return new DateTime(date.Year, date.Month, 1).AddMonths(1).AddTicks(-1);
        }
    }
}
