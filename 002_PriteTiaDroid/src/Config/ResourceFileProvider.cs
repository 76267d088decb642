using Microsoft.Extensions.FileProviders;

namespace PriteTia.Config
{
    /// <summary>
    /// Serves the files embedded in this assembly by their logical names, such as appsettings.json.
    /// Nothing is watched, because the configuration is never reloaded.
    /// </summary>
    public class ResourceFileProvider : EmbeddedFileProvider
    {
        public ResourceFileProvider() : base(typeof(ResourceFileProvider).Assembly, string.Empty)
        {
        }
    }
}
