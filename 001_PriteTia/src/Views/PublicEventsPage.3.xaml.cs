using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace PriteTia.Views
{
    [XamlFilePath("Views/PublicEventsPage.xaml")]
    public partial class PublicEventsPage : BasePage<PriteTia.ViewModels.PublicEventsPageViewModel>
    {
        double _FeatureImageHeightRequest;
        public double FeatureImageHeightRequest
        {
            get { return _FeatureImageHeightRequest; }
            set { _FeatureImageHeightRequest = value; }
        }

        /// <summary>
        /// Holds 0 until the binding supplies a height.
        /// </summary>
        public static readonly BindableProperty FeatureImageHeightRequestProperty = BindableProperty.Create("FeatureImageHeightRequest", typeof(double), typeof(PublicEventsPage), 0.00, BindingMode.OneWay);

        public PublicEventsPage()
        {
            InitializeComponent();

            // The path resolves against the page's BindingContext, so the view model's
            // FeatureImageHeightRequest feeds this property; one-way means the page never writes
            // it back.
            SetBinding(FeatureImageHeightRequestProperty, "FeatureImageHeightRequest");
        }
    }
}
