/*
 * Code-behind for a compiled-XAML MvvmCross master-detail page on MasterDetailViewModel, presented
 * without a wrapping navigation page or history.
 */
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MvvmCross.Forms.Views;
using PriteTia.ViewModels;

namespace PriteTia.Views
{
    [XamlCompilation( XamlCompilationOptions.Compile )]
    [MvxMasterDetailPagePresentation( WrapInNavigationPage = false, NoHistory = true )]
    public partial class MasterDetailPage : MvxMasterDetailPage<MasterDetailViewModel>
    {
        public MasterDetailPage()
        {
            // Builds the page from the compiled XAML markup.
            InitializeComponent();
        }
    }
}
