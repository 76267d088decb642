/*
 * Groups the category lists the app works with: problem report types, things to do, public events
 * and public facilities.
 */
using System.Collections.Generic;

namespace PriteTia.Models
{
    public class Categories
    {
        public List<ReportAProblem> ReportAProblem { get; set; }

        public List<ThingsToDo> ThingsToDo { get; set; }

		/// <summary>
		/// Alias of WhatsOn, so reading or writing either name uses the same list.
		/// </summary>
		public List<PublicEventInfo> PublicEvents
        {
            get => WhatsOn;
            set => WhatsOn = value;
        }

		public List<PublicEventInfo> WhatsOn { get; set; }

        public List<ThingsToDo> PublicFacilities { get; set; }
    }
}
