/*
 * Groups the event details for one day, with a long-date heading for list sections.
 */
using System;
using System.Collections.ObjectModel;

namespace PriteTia.Models
{
    public class DateEvents : ObservableCollection<PublicEventDetailsModel>
    {
        public DateTime Date { get; set; }
        
        /// <summary>
        /// Uses the current culture's long date pattern.
        /// </summary>
        public string DateString => Date.ToString("D");
    }
}
