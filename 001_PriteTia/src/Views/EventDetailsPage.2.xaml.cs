using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PriteTia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EventDetailsPage : BasePage<ViewModels.EventDetailsViewModel>
    {
        /// <summary>
        /// Page is a view over EventDetailsViewModel; layout and bindings are in the XAML.
        /// </summary>
        public EventDetailsPage()
        {
            // Must run first so named elements and bindings exist before use.
            InitializeComponent();
        }
    }
}
