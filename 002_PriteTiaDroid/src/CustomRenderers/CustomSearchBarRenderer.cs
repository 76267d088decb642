/*
 * Renders every SearchBar and tints the native SearchView's magnifier icon with the colour held in
 * the shared "SearchBarTextColour" resource.
 */
using Android.Content;
using Android.Widget;
using PriteTia.Helpers;
using Xamarin.Forms.Platform.Android;
using Color = Xamarin.Forms.Color;
using View = Android.Views.View;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.SearchBar), typeof(PriteTia.Droid.CustomRenderers.CustomSearchBarRenderer))]

namespace PriteTia.Droid.CustomRenderers
{
    //Rendering for withing the searchbar
    public class CustomSearchBarRenderer : SearchBarRenderer
    {
        public CustomSearchBarRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.SearchBar> e)
        {
            base.OnElementChanged(e);
            // The icon's platform id is looked up by name. If Control is not a SearchView, or the
            // view is not found, searchButton is null and the pattern match below skips the tint.
            View searchButton = (Control as global::Android.Widget.SearchView)?.FindViewById(
                Context.Resources.GetIdentifier("android:id/search_mag_icon", null, null));

            if (searchButton is ImageView img)
            {
                // The resource value is cast to a Forms Color, so a resource of any other type
                // throws here.
                img.SetColorFilter(((Color)ResourceHelper.GetResourceValue("SearchBarTextColour")).ToAndroid());
            }
        }
    }
}
