/*
 * Code-behind for a filters page: when a pan on a category header finishes, the handler reads that
 * header's binding context and, if it is a ThingsToDoCategories, asks it to toggle its section.
 */
using PriteTia.Models;
using PriteTia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PriteTia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ThingsToDoFiltersPage : BasePage<ThingsToDoFiltersViewModel>
    {
        public ThingsToDoFiltersPage()
        {
            InitializeComponent();
        }

        private void OnSectionToggleMoved(object sender, PanUpdatedEventArgs e)
        {
            switch (e.StatusType)
            {
                // Only Completed acts, so each finished pan toggles once; Started, Running and
                // Canceled updates fall to the default and change nothing.
                case GestureStatus.Completed:
                    if (sender is BindableObject categoryHeader)
                    {
                        // A sender that is not bindable, or is bound to another type, is ignored
                        // without error.
                        if (categoryHeader.BindingContext is ThingsToDoCategories category)
                        {
                            category.ToggleSectionState();
                        }
                    }
                    
                    break;

                default:
                    break;
            }
        }
    }
}
