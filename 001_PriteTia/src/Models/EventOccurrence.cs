/*
 * Holds one dated occurrence of an event, with start and end kept as strings and parsed on each
 * read.
 */
using System;

namespace PriteTia.Models
{
    public class EventOccurrence
    {
        public int Id { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }

        /// <summary>
        /// DateTime.Parse throws if StartDate is null or not a date.
        /// </summary>
        public DateTime StartDateTime => DateTime.Parse(StartDate);

        public DateTime EndDateTime
        {
            get
            {
                DateTime output;
                // A missing or unparseable EndDate falls back to the start, giving a zero-length
                // occurrence.
                if (!DateTime.TryParse(EndDate, out output))
                {
                    return StartDateTime;
                }

                return output;
            }
        }
    }
}
