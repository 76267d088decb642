/*
 * Bindable wrapper that pairs a ThingsToDo with an IsSelected flag, which raises PropertyChanged
 * when it changes.
 */
using MvvmCross.ViewModels;

namespace PriteTia.Models
{
    public class ThingsToDoSelectable : MvxNotifyPropertyChanged
    {
        private bool _isSelected;
        public ThingsToDo ThingToDo { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }
    }
}
