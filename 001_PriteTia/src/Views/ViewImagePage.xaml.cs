/*
 * Code-behind for a compiled XAML page whose base class is parameterized with
 * ViewImagePageViewModel.
 */
using PriteTia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PriteTia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewImagePage : BasePage<ViewImagePageViewModel>
    {
        public ViewImagePage()
        {
            // Builds the controls declared in the page's XAML markup.
            InitializeComponent();
        }
    }
}
