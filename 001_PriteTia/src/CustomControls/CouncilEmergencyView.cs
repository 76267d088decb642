/*
 * Builds a tappable horizontal row in code: an icon label, a text label and a tap recognizer.
 * Every binding uses this view as its source, so the row follows the view's own Command and
 * CommandParameter rather than its BindingContext. A tap therefore runs whatever command and
 * number are set at that moment.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace PriteTia.CustomControls
{
    /// <summary>
    /// The council's emergency line: a phone icon and the number (CommandParameter). A tap runs
    /// Command with the number.
    /// </summary>
    public class CouncilEmergencyView : ContentView
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(CouncilEmergencyView));

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(string), typeof(CouncilEmergencyView));

        public CouncilEmergencyView()
        {
            // The glyph and style are looked up once at construction, and the resource indexer
            // throws if either key is missing. Only the colours below follow later resource
            // changes.
            var icon = new Label
            {
                Text = (string)Application.Current.Resources["Phone"],
                Style = (Style)Application.Current.Resources["Icomoon"],
                FontSize = 24,
                VerticalOptions = LayoutOptions.Center
            };
            // A dynamic resource, so the colour changes whenever the app's "EmergencyIconColour"
            // entry is replaced, for example by a theme switch.
            icon.SetDynamicResource(Label.TextColorProperty, "EmergencyIconColour");

            var text = new Label { VerticalOptions = LayoutOptions.Center };
            // The number is formatted into the sentence: CommandParameter "123" shows "Emergency?
            // Call Council on 123". A null number leaves only the fixed words.
            text.SetBinding(Label.TextProperty, new Binding(nameof(CommandParameter), stringFormat: "Emergency? Call Council on {0}", source: this));
            text.SetDynamicResource(Label.TextColorProperty, "EmergencyTextColor");

            var tap = new TapGestureRecognizer();
            // These bindings keep the recognizer in step if Command or the number are set or
            // changed after construction.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(Command), source: this));
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding(nameof(CommandParameter), source: this));
            GestureRecognizers.Add(tap);

            // A Thickness of (16, 8) gives 16 units of padding left and right and 8 units top and
            // bottom.
            Content = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(16, 8), Children = { icon, text } };
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public string CommandParameter
        {
            get => (string)GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }
    }
}
