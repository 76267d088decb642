/*
 * A StackLayout-based pin view that exposes an icon colour and icon text as two-way bindable
 * properties, defaulting to a category colour constant and a resource string, and can be built
 * with both values supplied.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using PriteTia.Helpers;

namespace PriteTia.CustomControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CategoryPinView : StackLayout
    {
        public static readonly BindableProperty IconColourProperty = BindableProperty.Create(nameof(IconColour), typeof(Color), typeof(CategoryPinView), Color.FromHex(Constants.DefaultCategoryColorHex), BindingMode.TwoWay);
        public Color IconColour
        {
            get { return (Color)GetValue(IconColourProperty); }
            set { SetValue(IconColourProperty, value); }
        }

        /// <summary>
        /// The default text is looked up once, when this static field is initialised, not per
        /// instance.
        /// </summary>
        public static readonly BindableProperty IconTextProperty = BindableProperty.Create(nameof(IconText), typeof(string), typeof(CategoryPinView), ResourceHelper.GetResourceValue("DefaultCategoryIcon"), BindingMode.TwoWay);
        public string IconText
        {
            get { return (string)GetValue(IconTextProperty); }
            set { SetValue(IconTextProperty, value); }
        }

        public CategoryPinView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Both properties are assigned before InitializeComponent, so they already hold the given
        /// values when the compiled XAML is loaded.
        /// </summary>
        public CategoryPinView(string iconText, Color iconColour)
        {
            IconText = iconText;
            IconColour = iconColour;
            InitializeComponent();
        }
    }
}
