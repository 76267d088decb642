/*
 * Pairs a report-a-problem category with a bindable checked flag, so a list can show and toggle
 * each category.
 */
using MvvmCross.ViewModels;

namespace PriteTia.Models
{
    public class CategoryWrapper: MvxNotifyPropertyChanged
    {
        private bool _ischecked;

        public CategoryWrapper(ReportAProblem category, bool ischecked)
        {
            Category = category;
            IsChecked = ischecked;
        }

        public ReportAProblem Category { get; }

        public bool IsChecked
        {
            get => _ischecked;

            set
            {
                // An unchanged value returns early, so no change notification is raised for it.
                if (_ischecked == value)
                    return;

                SetProperty(ref _ischecked, value);
            }
        }
    }
}
