/*
 * Code-behind for the event settings page, where finishing a pan gesture on a section's toggle
 * flips that section's state.
 */
using PriteTia.Models;
using PriteTia.ViewModels;
using Xamarin.Forms.Xaml;

namespace PriteTia.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EventSettingsPage : BasePage<EventsSettingsPageViewModel>
	{
		public EventSettingsPage ()
		{
			InitializeComponent ();
		}

		private void OnSectionToggleMoved(object sender, Xamarin.Forms.PanUpdatedEventArgs e)
		{
			// Only the Completed update acts, so one drag toggles once; senders not bound to
			// EventsCategories are ignored.
			if (e.StatusType != Xamarin.Forms.GestureStatus.Completed || !(sender is Xamarin.Forms.BindableObject bindableObject) || !(bindableObject.BindingContext is EventsCategories theSection))
				return;

			theSection.ToggleSectionState();
		}
	}
}
