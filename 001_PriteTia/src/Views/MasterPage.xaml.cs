/*
 * Code-behind for a compiled XAML page bound to MasterViewModel, which MvvmCross shows in the
 * master pane, kept out of navigation history.
 */
using MvvmCross.Forms.Presenters.Attributes;
using PriteTia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PriteTia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxMasterDetailPagePresentation(MasterDetailPosition.Master, NoHistory = true)]
    public partial class MasterPage : BasePage<MasterViewModel>
    {
        public MasterPage()
        {
            // Builds the XAML-defined elements; they do not exist until this call runs.
            this.InitializeComponent();
        }
    }
}
