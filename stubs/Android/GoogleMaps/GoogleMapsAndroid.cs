// Stands in for Xamarin.Forms.GoogleMaps (Android): FormsGoogleMaps.Init, PlatformConfig, the MapRenderer base and the
// bitmap descriptor factories. Nothing is drawn: the renderer reports the headless native map ready to its subclass.
using System.IO;
using Xamarin.Forms.GoogleMaps.Android;
using Xamarin.Forms.GoogleMaps.Android.Factories;
using Xamarin.Forms.Platform.Android;

namespace Xamarin
{
    public static class FormsGoogleMaps
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>The configuration given to Init; its factory turns pin icons into native bitmaps.</summary>
        public static PlatformConfig Config { get; private set; }

        public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle, PlatformConfig config = null)
        {
            Config = config ?? new PlatformConfig();
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.GoogleMaps.Android
{
    public sealed class PlatformConfig
    {
        public IBitmapDescriptorFactory BitmapDescriptorFactory { get; set; } = DefaultBitmapDescriptorFactory.Instance;
    }

    /// <summary>Gets a GoogleMaps Map; once the native map is ready (on a later turn of the main loop) OnMapReady runs.</summary>
    public class MapRenderer : ViewRenderer<Map, global::Android.Views.View>
    {
        public MapRenderer(global::Android.Content.Context context) : base(context)
        {
        }

        protected global::Android.Gms.Maps.GoogleMap NativeMap { get; private set; }

        protected Map Map => Element;

        protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                var map = e.NewElement;
                NativeMap = NativeMap ?? new global::Android.Gms.Maps.GoogleMap();
                Device.BeginInvokeOnMainThread(() => OnMapReady(NativeMap, map));
            }
        }

        protected virtual void OnMapReady(global::Android.Gms.Maps.GoogleMap nativeMap, Map map)
        {
        }
    }
}

namespace Xamarin.Forms.GoogleMaps.Android.Factories
{
    public interface IBitmapDescriptorFactory
    {
        global::Android.Gms.Maps.Model.BitmapDescriptor ToNative(BitmapDescriptor descriptor);
    }

    /// <summary>Decodes the descriptor's stream into a new native bitmap on each call.</summary>
    public sealed class DefaultBitmapDescriptorFactory : IBitmapDescriptorFactory
    {
        public static DefaultBitmapDescriptorFactory Instance { get; } = new DefaultBitmapDescriptorFactory();

        public global::Android.Gms.Maps.Model.BitmapDescriptor ToNative(BitmapDescriptor descriptor)
        {
            // One descriptor's stream is read by one caller at a time, from its start.
            lock (descriptor)
            {
                var bytes = new MemoryStream();
                if (descriptor.Stream.CanSeek)
                    descriptor.Stream.Position = 0;
                descriptor.Stream.CopyTo(bytes);
                return new global::Android.Gms.Maps.Model.BitmapDescriptor($"bitmap:{descriptor.Id}:{bytes.Length} bytes");
            }
        }
    }
}
