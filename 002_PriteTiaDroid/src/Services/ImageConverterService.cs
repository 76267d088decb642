/*
 * Renders Xamarin.Forms views off screen into PNG bytes. Each view is laid out in
 * device-independent units, then given a native renderer from FormsActivity.Instance and laid out
 * again in pixels. The native view is then drawn onto an ARGB bitmap, which is compressed. The
 * list overload does this for each key's unselected and selected view, in list order.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Graphics;
using PriteTia.Interfaces;
using PriteTia.Models;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using View = Xamarin.Forms.View;

namespace PriteTia.Droid.Services
{
    /// <summary>
    /// Draws Forms views, sized by their WidthRequest and HeightRequest, into PNG bytes through
    /// their native renderers.
    /// </summary>
    public class ImageConverterService : IImageConverterService
    {
        public byte[] ConvertViewToImageBytes(View view)
        {
            var context = FormsActivity.Instance;
            var density = context.Resources.DisplayMetrics.Density;
            // Request sizes are in dp, and density turns them into pixels: a 40 x 40 request at
            // density 3 gives a 120 x 120 bitmap. Fractions are truncated, and a size that comes
            // out at zero or below makes Bitmap.CreateBitmap throw.
            var width = (int)(view.WidthRequest * density);
            var height = (int)(view.HeightRequest * density);

            view.Layout(new Rectangle(0, 0, view.WidthRequest, view.HeightRequest));
            var nativeView = Platform.CreateRendererWithContext(view, context).View;
            nativeView.Layout(0, 0, width, height);

            using (var bitmap = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888))
            using (var canvas = new Canvas(bitmap))
            using (var stream = new MemoryStream())
            {
                nativeView.Draw(canvas);
                // PNG is lossless, so Android ignores the quality value of 100.
                bitmap.Compress(Bitmap.CompressFormat.Png, 100, stream);
                return stream.ToArray();
            }
        }

        public List<(ThingsToDoIconCache.Key cacheKey, byte[] unselectedImageBytes, byte[] selectedImageBytes)>
            ConvertViewsToImageBytes(
                List<(ThingsToDoIconCache.Key cacheKey, View unselectedView, View selectedView)> views)
        {
            return views.Select(v => (v.cacheKey, ConvertViewToImageBytes(v.unselectedView),
                ConvertViewToImageBytes(v.selectedView))).ToList();
        }
    }
}
