/*
 * Renders every NavigationPage. Each time the page element changes or the view is resized, it
 * reads the theme's action bar height and stores it in the static App.NavigationBarHeight,
 * converted from pixels to density-independent units.
 */
using Android.Content;
using Android.Content.Res;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.NavigationPage), typeof(PriteTia.Droid.CustomRenderers.CustomNavigationPageRenderer))]

namespace PriteTia.Droid.CustomRenderers
{
    //Custom handling for the navigation page. Mostly to ensure that the correct nav bar size is set in the app
    public class CustomNavigationPageRenderer : NavigationPageRenderer
    {
        private Context _context;

        public CustomNavigationPageRenderer(Context context) : base(context)
        {
            _context = context;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.NavigationPage> e)
        {
            base.OnElementChanged(e);
            SetNavigationBarHeight();
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);
            SetNavigationBarHeight();
        }

        private void SetNavigationBarHeight()
        {
            // The styled-attribute lookup goes through the context kept by the constructor, so the
            // height follows that context's theme.
            TypedArray typedArray = _context.Theme.ObtainStyledAttributes(new[] { Android.Resource.Attribute.ActionBarSize });
            // GetDimension returns pixels, or the default 0 if the attribute is missing. Dividing
            // by density gives dp, so 168 px at density 3 stores 56, and the cast truncates any
            // fraction.
            App.NavigationBarHeight = (int)(typedArray.GetDimension(0, 0) / Resources.DisplayMetrics.Density);
            // Recycle hands the array back to the system, so it must come after the read.
            typedArray.Recycle();
        }
    }
}
