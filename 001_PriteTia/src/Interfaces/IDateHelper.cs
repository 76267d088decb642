/*
 * Builds start and end DateTime bounds for a date, given today's date.
 */
using System;

namespace PriteTia.Interfaces
{
    public interface IDateHelper
    {
        DateTime GenerateStartTimeForDate(DateTime today, DateTime date);
        DateTime GenerateEndTimeForDate(DateTime today, DateTime date);
    }
}
