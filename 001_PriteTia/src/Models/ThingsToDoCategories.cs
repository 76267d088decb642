/*
 * Observable group of selectable things-to-do entries with a group title. Its derived
 * IsSectionSelected is true when at least one entry is selected. ObservableCollection does not
 * watch its items' PropertyChanged, so a caller that changes an entry's IsSelected directly must
 * then call NotifySelectionChanged for bindings to see the new section state.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace PriteTia.Models
{
    public class ThingsToDoCategories : ObservableCollection<ThingsToDoSelectable>
    {
        public ThingsToDoCategories()
        {
            
        }

        public ThingsToDoCategories(System.Collections.Generic.IEnumerable<ThingsToDoSelectable> categories):base(categories)
        {
            
        }

        public string GroupTitle { get; set; }

        public void SelectAll()
        {
            foreach (var c in this)
            {
                c.IsSelected = true;
            }
        }

        public void SelectNone()
        {
            foreach (var c in this)
            {
                c.IsSelected = false;
            }
        }

        public void NotifySelectionChanged()
        {
            OnPropertyChanged(new PropertyChangedEventArgs("IsSectionSelected"));
        }

        public bool IsSectionSelected
        {
            get { return Count > 0 && this.Any(t => t.IsSelected); }
        }

        /// <summary>
        /// Clears all entries if any is selected, otherwise selects all, then raises the change.
        /// For example, with one of three entries selected, toggling deselects all three.
        /// </summary>
        public void ToggleSectionState()
        {
            if (IsSectionSelected)
                SelectNone();
            else
                SelectAll();

            OnPropertyChanged(new PropertyChangedEventArgs("IsSectionSelected"));
        }
    }
}
