using MvvmCross.Forms.Presenters.Attributes;

using PriteTia.ViewModels;

using Xamarin.Forms.Xaml;

namespace PriteTia.Views
{    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxMasterDetailPagePresentationAttribute(MasterDetailPosition.Master, NoHistory = true)]
    public partial class MasterPage : BasePage<MasterViewModel>
    {
    }
}
