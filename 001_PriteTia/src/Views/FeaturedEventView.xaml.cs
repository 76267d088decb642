using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PriteTia.Views
{
    /// <summary>
    /// The featured-event card at the top of the events list. The page that shows it binds
    /// FeaturedTap's command and FeaturedImage's height, because the card's binding context is
    /// the featured event.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FeaturedEventView : ContentView
    {
        public FeaturedEventView()
        {
            InitializeComponent();
        }
    }
}
