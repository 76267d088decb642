/*
 * Turns a deep link into a request for EventDetailsViewModel, renaming the eventId parameter to
 * eventSummaryId and passing eventOccurrenceId through.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using PriteTia.ViewModels;

namespace PriteTia.Navigation
{
    public class EventDetailsNavigationFacade : IMvxNavigationFacade
    {
        public Task<MvxViewModelRequest> BuildViewModelRequest(string url, IDictionary<string, string> currentParameters)
        {
            var parameters = new Dictionary<string, string>();
            string eventId = "";
            string eventOccurrenceId = "";
            // With no parameters both values stay empty strings; with parameters that lack a key,
            // TryGetValue sets that value to null, so the bundle gets null rather than an empty
            // string.
            if (currentParameters != null)
            {
                currentParameters.TryGetValue("eventId", out eventId);
                currentParameters.TryGetValue("eventOccurrenceId", out eventOccurrenceId);
            }
            parameters.Add("eventSummaryId",eventId);
            parameters.Add("eventOccurrenceId",eventOccurrenceId);
            var request = new MvxViewModelRequest(typeof(EventDetailsViewModel), new MvxBundle(parameters), new MvxBundle());
            return Task.FromResult(request);
        }
    }
}
