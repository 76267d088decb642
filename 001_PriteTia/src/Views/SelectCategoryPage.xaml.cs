/*
 * Xamarin.Forms page typed to SelectCategoryPageViewModel through its generic base page, with XAML
 * compiled at build time.
 */
using PriteTia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PriteTia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectCategoryPage : BasePage<SelectCategoryPageViewModel>
    {
        public SelectCategoryPage()
        {
            // Builds the controls declared in the XAML; they are unavailable until this runs.
            InitializeComponent();
        }
    }
}
