using Xamarin.Forms;

namespace PriteTia.CustomControls
{
    /// <summary>
    /// An entry of the report form with a field title; the platform renderer styles it.
    /// </summary>
    public class ReportEntry : Entry
    {
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(ReportEntry));

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }
    }
}
