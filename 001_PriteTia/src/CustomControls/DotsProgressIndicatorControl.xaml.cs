/*
 * Shows a row of dot labels inside Root, one per item of ItemsSource, with the label at index
 * Position fully opaque and the rest at half opacity. The row is rebuilt only when ItemsSource
 * changes or Refresh is called. Changes to Position, FontSize, IcomoonText and IcomoonStyle are
 * pushed into the existing labels, and each new label also takes their current values, so these
 * properties can be set before or after ItemsSource.
 */
using PriteTia.Helpers;
using System;
using System.Collections;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PriteTia.CustomControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DotsProgressIndicatorControl : StackLayout
    {
        /// <summary>
        /// Changing this rebuilds every dot, while a null value is ignored and the previous dots
        /// stay.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            propertyName: nameof(ItemsSource),
            defaultValue: default,
            returnType: typeof(IEnumerable),
            declaringType: typeof(DotsProgressIndicatorControl),
            propertyChanged: OnItemsSourcePropertyChanged);

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(
            propertyName: nameof(FontSize),
            defaultValue: 12D, propertyChanged: OnFontSizePropertyChanged,
            returnType: typeof(double),
            declaringType: typeof(DotsProgressIndicatorControl));

        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        /// <summary>
        /// Text shown by every dot label; it is null by default, so the dots show nothing until it
        /// is set.
        /// </summary>
        public static readonly BindableProperty IcomoonTextProperty = BindableProperty.Create(
            propertyName: nameof(IcomoonText),
            defaultValue: default,
            returnType: typeof(string),
            declaringType: typeof(DotsProgressIndicatorControl),
            propertyChanged: OnIcomoonTextPropertyChanged);

        public string IcomoonText
        {
            get => (string)GetValue(IcomoonTextProperty);
            set => SetValue(IcomoonTextProperty, value);
        }

        public static readonly BindableProperty IcomoonStyleProperty = BindableProperty.Create(
           propertyName: nameof(IcomoonStyle),
           defaultValue: default,
           returnType: typeof(Style),
           declaringType: typeof(DotsProgressIndicatorControl),
           propertyChanged: OnIcomoonStylePropertyChanged);

        public Style IcomoonStyle
        {
            get => (Style)GetValue(IcomoonStyleProperty);
            set => SetValue(IcomoonStyleProperty, value);
        }

        /// <summary>
        /// Index of the highlighted dot; a value outside 0 to count-1, such as -1, leaves every dot
        /// at 0.5 opacity.
        /// </summary>
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(
            propertyName: nameof(Position),
            defaultValue: default(int),
            returnType: typeof(int),
            declaringType: typeof(DotsProgressIndicatorControl),
            propertyChanged: OnPositionPropertyChanged);

        public int Position
        {
            get => (int)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        public DotsProgressIndicatorControl()
        {
            InitializeComponent();
        }

        private static void OnItemsSourcePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // A null or non-enumerable value returns before Clear, so the old dots remain on
            // screen.
            if (!(newValue is IEnumerable enumerable))
                return;

            var control = (DotsProgressIndicatorControl)bindable;
            // Every old label is dropped, so the dots match the new sequence one to one.
            control.Root.Children.Clear();
            var count = 0;
            foreach (var item in enumerable)
            {
                // Example: three items with Position 1 give opacities 0.5, 1, 0.5. The color is
                // looked up from the ProgressIndicator resource once for each label.
                var label = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = (Color)ResourceHelper.GetResourceValue("ProgressIndicator"),
                    Opacity = count == control.Position ? 1d : 0.5d,
                    FontSize = control.FontSize,
                    Text = control.IcomoonText,
                    Style = control.IcomoonStyle
                };
                control.Root.Children.Add(label);
                count++;
            }
        }

        private static void OnPositionPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (DotsProgressIndicatorControl)bindable;

            int value = (int)newValue;
            // Only opacity changes here, and the number of dots stays what the last rebuild made.
            for (int i = 0; i < control.Root.Children.Count; i++)
            {
                var child = control.Root.Children[i];
                var opacity = i == value ? 1d : 0.5d;
                // Dots already at their target are left alone. A dot that is mid-fade has an
                // in-between opacity, so its fade is cancelled and restarted toward the new
                // target.
                if (!child.Opacity.Equals(opacity))
                {
                    child.CancelAnimations();
                    // FadeTo runs with its default duration and is not awaited, so this callback
                    // returns before the fade ends.
                    child.FadeTo(opacity);
                }
            }
        }

        private static void OnFontSizePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (DotsProgressIndicatorControl)bindable;

            double value = (double)newValue;
            // Cast<Label> relies on Root holding only the labels built in
            // OnItemsSourcePropertyChanged.
            foreach (Label label in control.Root.Children.Cast<Label>())
            {
                label.FontSize = value;
            }
        }

        private static void OnIcomoonTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (DotsProgressIndicatorControl)bindable;

            string value = (string)newValue;
            foreach (Label label in control.Root.Children.Cast<Label>())
            {
                label.Text = value;
            }
        }

        private static void OnIcomoonStylePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (DotsProgressIndicatorControl)bindable;

            Style value = (Style)newValue;
            foreach (Label label in control.Root.Children.Cast<Label>())
            {
                label.Style = value;
            }
        }

        /// <summary>
        /// Rebuilds from the given sequence without assigning ItemsSource. This matters when the
        /// same collection was changed in place, because setting a bindable property to the same
        /// instance raises no propertyChanged. Position is left unchanged.
        /// </summary>
        public void Refresh(IEnumerable enumerable)
        {
            OnItemsSourcePropertyChanged(this, default, enumerable);
        }
    }
}
