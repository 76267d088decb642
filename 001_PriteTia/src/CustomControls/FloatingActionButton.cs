/*
 * A 56 by 56 Button with a corner radius of 28. Its Text and TextColor are copied from IconText
 * and IconColor in propertyChanged callbacks. The font family comes from the "IcomoonFontFamily"
 * dynamic resource, so the text renders as an icon glyph.
 */
using Xamarin.Forms;

namespace PriteTia.CustomControls
{
    /// <summary>
    /// A round button showing one icon-font glyph (IconText) in IconColor.
    /// </summary>
    public class FloatingActionButton : Button
    {
        /// <summary>
        /// Text is written only when IconText changes, so a Text set directly stays until IconText
        /// is next set.
        /// </summary>
        public static readonly BindableProperty IconTextProperty =
            BindableProperty.Create(nameof(IconText), typeof(string), typeof(FloatingActionButton),
                propertyChanged: (bindable, oldValue, newValue) => ((Button)bindable).Text = (string)newValue);

        /// <summary>
        /// Default Color.Default fires no propertyChanged, so TextColor stays the button's own
        /// until IconColor is set.
        /// </summary>
        public static readonly BindableProperty IconColorProperty =
            BindableProperty.Create(nameof(IconColor), typeof(Color), typeof(FloatingActionButton), Color.Default,
                propertyChanged: (bindable, oldValue, newValue) => ((Button)bindable).TextColor = (Color)newValue);

        public FloatingActionButton()
        {
            WidthRequest = 56;
            HeightRequest = 56;
            // A radius of half of 56 makes the button a circle. Keep it at half of any new size.
            CornerRadius = 28;
            SetDynamicResource(FontFamilyProperty, "IcomoonFontFamily");
        }

        public string IconText
        {
            get => (string)GetValue(IconTextProperty);
            set => SetValue(IconTextProperty, value);
        }

        public Color IconColor
        {
            get => (Color)GetValue(IconColorProperty);
            set => SetValue(IconColorProperty, value);
        }
    }
}
