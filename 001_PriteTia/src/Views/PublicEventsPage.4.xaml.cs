using Xamarin.Forms;

namespace PriteTia.Views
{
    public partial class PublicEventsPage : BasePage<ViewModels.PublicEventsPageViewModel>
    {
        public PublicEventsPage()
        {
            // Builds the XAML card, whose bindings reference this page as "Me".
            InitializeComponent();
        }
    }
}
