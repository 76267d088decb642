/*
 * Styling options for rendered HTML content; padding is a string and each colour is nullable, so
 * it can be left unset.
 */
using Xamarin.Forms;

namespace PriteTia.Models
{
    public class HtmlSourceConfiguration
    {
        public string BodyPadding { get; set; }

        public Color? BodyBackgroundColour { get; set; }

        public Color? TextColour { get; set; }

        public Color? LinkColour { get; set; }

        public Color? LinkVisitedColour { get; set; }
    }
}
