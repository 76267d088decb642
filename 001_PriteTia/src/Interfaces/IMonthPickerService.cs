using System;

namespace PriteTia.Interfaces
{
    /// <summary>
    /// Opens a dialog that allows a user to select a month.
    /// </summary>
    public interface IMonthPickerService
    {
        /// <summary>
        /// Opens a dialog that displays currentMonth and [currentYear - 10; currentYear + 10]  years list.
        /// </summary>
        /// <param name="currentMonth">Month to display. Valid values are 1-12.</param>
        /// <param name="currentYear">Year to display. Valid values are [1900, 2099]</param>
        /// <param name="callback">A method to call when a user selects a month and year. The return value is a new DateTime at first day of the month. This is a lazy load method in a background thread.</param>
        void GetMonth(int currentMonth, int currentYear, Action<DateTime> callback);
    }
}
