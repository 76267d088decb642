/*
 * Declares a XAML-compiled Xamarin.Forms page built on BasePage, typed with BinDetailViewModel.
 */
using PriteTia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PriteTia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BinDetailPage : BasePage<BinDetailViewModel>
    {
        public BinDetailPage()
        {
            // Builds the page's controls from its compiled XAML; they cannot be used before this
            // runs.
            InitializeComponent();
        }
    }
}
