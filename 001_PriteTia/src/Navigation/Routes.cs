using MvvmCross.Navigation;
using PriteTia.Navigation;
using PriteTia.ViewModels;

// The app's deep links and in-app links (pritetia://...). Query parameters reach the view model's
// Init by name: pritetia://EventDetails/?eventSummaryId=N&eventOccurrenceId=M goes straight to the
// event; links that name the event eventId go through EventDetailsNavigationFacade; pritetia://Home
// opens My Place or the home screen through HomeNavigationFacade.
[assembly: MvxNavigation(typeof(EventDetailsViewModel), @"^pritetia://EventDetails/?\?(.*&)?eventSummaryId=")]
[assembly: MvxNavigation(typeof(EventDetailsNavigationFacade), @"^pritetia://EventDetails/?\?(?!(.*&)?eventSummaryId=)(.*&)?eventId=")]
[assembly: MvxNavigation(typeof(HomeNavigationFacade), @"^pritetia://Home/?(\?.*)?$")]
