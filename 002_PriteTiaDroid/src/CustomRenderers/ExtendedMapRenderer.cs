/*
 * Renders ExtendedMap with the GoogleMaps Android renderer and, once the native Google map is
 * ready, notifies the shared control through RaiseOnMapReady.
 */
using Android.Content;
using Android.Gms.Maps;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.GoogleMaps.Android;
using PriteTia.CustomControls;

[assembly: Xamarin.Forms.ExportRenderer(typeof(ExtendedMap), typeof(PriteTia.Droid.CustomRenderers.ExtendedMapRenderer))]

namespace PriteTia.Droid.CustomRenderers
{
    //Map renderer to render map native events
    public class ExtendedMapRenderer : MapRenderer
    {
        public ExtendedMapRenderer(Context context) : base(context)
        {
        }

        protected override void OnMapReady(GoogleMap nativeMap, Map map)
        {
            base.OnMapReady(nativeMap, map);

            // Element can be null if the renderer was detached before the map became ready. The
            // cast relies on this renderer being registered only for ExtendedMap.
            if (Element != null)
            {
                ((ExtendedMap)Element).RaiseOnMapReady();
            }
        }
    }
}
