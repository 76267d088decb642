/*
 * A Grid whose layout is built from compiled XAML and which exposes three string bindable
 * properties, each starting as null, that callers can bind text into.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PriteTia.CustomControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ThankYouView : Grid
    {
        public ThankYouView()
        {
            // Loads the compiled XAML layout into this Grid, so it must run before any child
            // elements defined there are used.
            InitializeComponent();
        }

        /// <summary>
        /// Bindings to this property default to two-way, so a binding with no explicit mode also
        /// writes changes back to its source.
        /// </summary>
        public static BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(ThankYouView), null, BindingMode.TwoWay);
        public string Title
        {
            // The cast is valid because the property was registered as string, and it yields null
            // until a value is set.
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public static BindableProperty SubTitleProperty = BindableProperty.Create(nameof(SubTitle), typeof(string), typeof(ThankYouView), null, BindingMode.TwoWay);
        public string SubTitle
        {
            get => (string)GetValue(SubTitleProperty);
            set => SetValue(SubTitleProperty, value);
        }

        public static BindableProperty AdditionalNoteProperty = BindableProperty.Create(nameof(AdditionalNote), typeof(string), typeof(ThankYouView), null, BindingMode.TwoWay);
        public string AdditionalNote
        {
            get => (string)GetValue(AdditionalNoteProperty);
            set => SetValue(AdditionalNoteProperty, value);
        }
    }
}
