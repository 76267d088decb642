using Newtonsoft.Json.Serialization;

namespace PriteTia.Converters
{
    /// <summary>
    /// Maps PascalCase properties to snake_case JSON names, as Google's web API uses (PlaceId to
    /// place_id, FormattedAddress to formatted_address).
    /// </summary>
    public class SnakeCasePropertyNamesContractResolver : DefaultContractResolver
    {
        public SnakeCasePropertyNamesContractResolver()
        {
            NamingStrategy = new SnakeCaseNamingStrategy();
        }
    }
}
