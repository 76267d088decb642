using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace PriteTia.Models
{
    /// <summary>
    /// Model for a categorised group of events. Used on the EventsView to display a list of events with categories.
    /// </summary>
    public class EventsCategories : System.Collections.ObjectModel.ObservableCollection<PublicEventModel>
    {
        /// <summary>
        /// Name of the categories. Displayed in the list to indicate which section the event is associated with.
        /// </summary>
        public string GroupTitle { get; set; }



        /// <summary>
        /// Items change one at a time, then NotifySelectionChanged refreshes the header.
        /// </summary>
        public void SelectAll()
        {
            foreach (var t in this)
            {
                t.IsChecked = true;
            }
        }

        /// <summary>
        /// Like SelectAll, this raises no section notification itself.
        /// </summary>
        public void SelectNone()
        {
            foreach (var t in this)
            {
                t.IsChecked = false;
            }
        }
        /// <summary>
        /// Notify the header to update the checked statues.
        /// </summary>
        public void NotifySelectionChanged()
        {
            // The collection does not notify when an item's IsChecked changes, so callers must
            // call this.
            OnPropertyChanged(new PropertyChangedEventArgs("IsSectionSelected"));
        }

        /// <summary>
        /// Section selected if at least 1 item in the section are selected.
        /// </summary>
        public bool IsSectionSelected
        {
            // Empty sections are never selected.
            get => Count > 0 && this.Any(t => t.IsChecked);
        }

        /// <summary>
        /// Called when a user wants to toggle the section from select / deselect
        /// </summary>
        public void ToggleSectionState()
        {
            // A partly selected section counts as selected, so a toggle clears it fully rather
            // than filling it.
            if (IsSectionSelected)
            {
                SelectNone();
            }
            else
            {
                SelectAll();
            }

            OnPropertyChanged(new PropertyChangedEventArgs("IsSectionSelected"));
        }

        public EventsCategories() { }


        /// <summary>
        /// Copies the given items into the collection.
        /// </summary>
        public EventsCategories(IEnumerable<PublicEventModel> categories)
            : base(categories)
        { }
    }
}
