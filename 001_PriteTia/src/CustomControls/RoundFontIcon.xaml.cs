/*
 * Circular icon control with bindable text, colour and font size. When the font size changes, a
 * static callback resizes the CircleFrame defined in the XAML, so the circle stays 14 units wider
 * than the font and fully rounded.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PriteTia.CustomControls {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RoundFontIcon : ContentView {

		public static readonly BindableProperty IconTextProperty =
			BindableProperty.Create(nameof(IconText),
				typeof(string),
				typeof(RoundFontIcon),
				defaultValue: string.Empty,
				defaultBindingMode: BindingMode.OneWay);

		public string IconText {
			get { return (string)GetValue(IconTextProperty); }
			set { SetValue(IconTextProperty, value); }
		}

		public static readonly BindableProperty IconColourProperty =
			BindableProperty.Create(nameof(IconColour),
			typeof(Color),
			typeof(RoundFontIcon),
			defaultValue: Color.Black,
			defaultBindingMode: BindingMode.OneWay);

		public Color IconColour {
			get { return (Color)GetValue(IconColourProperty); }
			set { SetValue(IconColourProperty, value); }
		}

		/// <summary>
		/// The default of 18 does not invoke OnFontSizePropertyChanged, so the frame keeps its XAML
		/// size until FontSize is set to a different value.
		/// </summary>
		public static readonly BindableProperty FontSizeProperty =
			BindableProperty.Create(nameof(FontSize),
				typeof(double),
				typeof(RoundFontIcon),
				defaultValue: (double)18,
				defaultBindingMode: BindingMode.OneWay,
				propertyChanged: OnFontSizePropertyChanged);

		public double FontSize {
			get { return (double)GetValue(FontSizeProperty); }
			set { SetValue(FontSizeProperty, value); }
		}

		public RoundFontIcon () {
			InitializeComponent();
		}

		static void OnFontSizePropertyChanged (BindableObject bindable, object oldValue, object newValue) {
			// A font size of 18 gives a frame of 32 by 32 with a corner radius of 16, which draws
			// a full circle around the glyph.
			double size = (double)newValue + 14;
			var thisControl = (RoundFontIcon)bindable;
			thisControl.CircleFrame.HeightRequest = size;
			thisControl.CircleFrame.WidthRequest = size;
			thisControl.CircleFrame.CornerRadius = (float)(size / 2);
		}
	}
}
