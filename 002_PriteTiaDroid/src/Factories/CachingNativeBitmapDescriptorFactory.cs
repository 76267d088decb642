/*
 * Converts map bitmap descriptors to native Google Maps ones, reusing earlier results keyed by the
 * descriptor's Id and otherwise delegating to the library's default factory.
 */
using System.Collections.Concurrent;
using Android.Gms.Maps.Model;
using Xamarin.Forms.GoogleMaps.Android.Factories;
using BitmapDescriptor = Android.Gms.Maps.Model.BitmapDescriptor;

namespace PriteTia.Droid.Factories
{
    //Camera marker caching for making it more efficient
    public class CachingNativeBitmapDescriptorFactory : IBitmapDescriptorFactory
    {
        readonly ConcurrentDictionary<string, BitmapDescriptor> _cache;

        public CachingNativeBitmapDescriptorFactory()
        {
            _cache = new ConcurrentDictionary<string, BitmapDescriptor>();
        }

        public BitmapDescriptor ToNative(Xamarin.Forms.GoogleMaps.BitmapDescriptor bitmapDescriptor)
        {
            var defaultFactory = DefaultBitmapDescriptorFactory.Instance;

            // Descriptors without an Id have no cache key, so they are converted afresh on every
            // call.
            if (!string.IsNullOrEmpty(bitmapDescriptor.Id))
            {
                // Under concurrent calls for one Id the factory may run more than once, but only
                // one result is stored and returned to all callers.
                return _cache.GetOrAdd(bitmapDescriptor.Id, _ =>
                    defaultFactory.ToNative(bitmapDescriptor));
            }
            return defaultFactory.ToNative(bitmapDescriptor);
        }
    }
}
