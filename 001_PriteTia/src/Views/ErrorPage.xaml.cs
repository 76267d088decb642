/*
 * Page code-behind typed by MvvmCross to ErrorPageViewModel, adding no logic beyond loading its
 * XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PriteTia.Views
{
    public partial class ErrorPage : MvvmCross.Forms.Views.MvxContentPage<PriteTia.ViewModels.ErrorPageViewModel>
    {
        public ErrorPage()
        {
            // Builds the controls declared in this page's XAML markup.
            InitializeComponent ();
        }
    }
}
