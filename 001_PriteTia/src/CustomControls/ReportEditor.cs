using Xamarin.Forms;

namespace PriteTia.CustomControls
{
    /// <summary>
    /// A multi-line field of the report and feedback forms with a field title. ScrollingEnabled
    /// tells the platform renderer whether the text scrolls inside the editor.
    /// </summary>
    public class ReportEditor : Editor
    {
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(ReportEditor));

        public static readonly BindableProperty ScrollingEnabledProperty =
            BindableProperty.Create(nameof(ScrollingEnabled), typeof(bool), typeof(ReportEditor), false);

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public bool ScrollingEnabled
        {
            get => (bool)GetValue(ScrollingEnabledProperty);
            set => SetValue(ScrollingEnabledProperty, value);
        }
    }
}
