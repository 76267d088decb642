/*
 * Bindable state for one public event's detail view: its summary, an occurrence, a colour, and
 * seen and subscribed flags. Each setter goes through MvvmCross SetProperty, which raises
 * PropertyChanged only when the new value differs, so bound views refresh only on real changes.
 */
using MvvmCross.ViewModels;

namespace PriteTia.Models
{
    public class PublicEventDetailsModel : MvxNotifyPropertyChanged
    {
        private bool _summarySeen;
        private PublicEventColor _summaryColor;
        private EventSummary _eventSummary;
        private EventOccurrence _eventOccurrence;
        private bool _eventSubscribed;

        public bool SummarySeen
        {
            get => _summarySeen;
            set => SetProperty(ref _summarySeen, value);
        }

        public PublicEventColor SummaryColor
        {
            get => _summaryColor;
            set => SetProperty(ref _summaryColor, value);
        }

        public EventSummary EventSummary
        {
            get => _eventSummary;
            set => SetProperty(ref _eventSummary, value);
        }

        public EventOccurrence EventOccurrence
        {
            get => _eventOccurrence;
            set => SetProperty(ref _eventOccurrence, value);
        }

        public bool EventSubscribed
        {
            get => _eventSubscribed;
            set => SetProperty(ref _eventSubscribed, value);
        }
    }
}
