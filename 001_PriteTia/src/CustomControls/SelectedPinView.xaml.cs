/*
 * A StackLayout that shows a category pin: the constructor stores the icon text and colour in
 * bindable properties, loads the XAML content, then adds a CategoryPinView built from the same two
 * arguments.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PriteTia.CustomControls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SelectedPinView : StackLayout
	{
		public SelectedPinView (string iconText, Color iconColour)
		{
			IconText = iconText;
			IconColour = iconColour;

			InitializeComponent ();
			// RootAbsoluteLayout is set up by InitializeComponent, so this must follow it; later
			// changes to IconText or IconColour do not reach this child.
			RootAbsoluteLayout.Children.Add(new CategoryPinView(iconText, iconColour));
		}

		public static readonly BindableProperty IconColourProperty =
			BindableProperty.Create("IconColour", typeof(Color), typeof(SelectedPinView), Color.FromHex(Helpers.Constants.DefaultCategoryColorHex));

		public static readonly BindableProperty IconTextProperty =
			BindableProperty.Create("IconText", typeof(string), typeof(SelectedPinView), Helpers.ResourceHelper.GetResourceValue("DefaultCategoryIcon"));

		public Color IconColour {
			get { return (Color)GetValue(IconColourProperty); }
			set { SetValue(IconColourProperty, value); }
		}

		public string IconText {
			get { return (string)GetValue(IconTextProperty); }
			set { SetValue(IconTextProperty, value); }
		}
	}
}
