using Xamarin.Forms;

namespace PriteTia.Helpers
{
    /// <summary>
    /// Reads the application's resources, merged theme dictionaries included.
    /// </summary>
    public static class ResourceHelper
    {
        /// <summary>
        /// Returns the raw resource (an OnPlatform value stays one), or null when the key is unknown.
        /// </summary>
        public static object GetResourceValue(string key)
        {
            return Application.Current.Resources.TryGetValue(key, out var value) ? value : null;
        }
    }
}
