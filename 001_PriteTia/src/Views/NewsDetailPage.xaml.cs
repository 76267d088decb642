/*
 * Code-behind for a news detail page typed to its view model through BasePage, dropping its web
 * view reference when hidden.
 */
using PriteTia.ViewModels;
using Xamarin.Forms.Xaml;

namespace PriteTia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewsDetailPage : BasePage<NewsDetailPageViewModel>
    {
        public NewsDetailPage()
            => InitializeComponent();

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Later code-behind reads of this field see null, even if the page appears again.
            NewsItemWebView = null;
        }
    }
}
