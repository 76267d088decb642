/*
 * Xamarin.Forms news page, with its base class typed by NewsPageViewModel.
 */
using Xamarin.Forms;

namespace PriteTia.Views
{
    public partial class NewsPage : BasePage<ViewModels.NewsPageViewModel>
    {
        public NewsPage()
        {
            // Loads the layout declared in the page's XAML.
            InitializeComponent();
        }
    }
}
