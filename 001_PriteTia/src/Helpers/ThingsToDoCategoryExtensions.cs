using PriteTia.CustomControls;
using PriteTia.Models;
using Xamarin.Forms;

namespace PriteTia.Helpers
{
    /// <summary>
    /// Builds the map pin views of a things-to-do category: its icon glyph in its colour. An
    /// unknown icon or a missing colour falls back to the default category pin.
    /// </summary>
    public static class ThingsToDoCategoryExtensions
    {
        public static View ToUnselectedPinView(this ThingsToDo thingsToDo)
        {
            return new CategoryPinView(GetGlyph(thingsToDo.IconName), GetColour(thingsToDo.IconColour));
        }

        public static View ToSelectedPinView(this ThingsToDo thingsToDo)
        {
            return new SelectedPinView(GetGlyph(thingsToDo.IconName), GetColour(thingsToDo.IconColour));
        }

        public static View CreateDefaultUnselectedPinView()
        {
            return new CategoryPinView(GetGlyph(null), GetColour(null));
        }

        public static View CreateDefaultSelectedPinView()
        {
            return new SelectedPinView(GetGlyph(null), GetColour(null));
        }

        /// <summary>
        /// The icon font glyph that App.xaml defines under the icon's name.
        /// </summary>
        internal static string GetGlyph(string iconName)
        {
            var glyph = string.IsNullOrEmpty(iconName) ? null : ResourceHelper.GetResourceValue(iconName) as string;
            return glyph ?? (string)ResourceHelper.GetResourceValue("DefaultCategoryIcon");
        }

        internal static Color GetColour(string iconColour)
        {
            return Color.FromHex(string.IsNullOrWhiteSpace(iconColour) ? Constants.DefaultCategoryColorHex : iconColour);
        }
    }
}
