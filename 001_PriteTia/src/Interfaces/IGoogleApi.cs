/*
 * Refit client for Google Places autocomplete and place details and for reverse geocoding; each
 * call passes the API key as a query value.
 */
using System.Threading.Tasks;
using PriteTia.Models;
using Refit;

namespace PriteTia.Interfaces
{
    public interface IGoogleApi
    {
        /// <summary>
        /// By default, results are limited to Australia and to strict bounds within a 50 km radius
        /// of a fixed point.
        /// </summary>
        [Get("/place/autocomplete/json")]
        Task<GoogleAddressList> GetGoogleAddressesList(string input, string key,
            string components = "country:au",
            string location = "-17.069,145.795", int radius = 50000, bool strictbounds = true, string region = "AU");

        [Get("/place/details/json")]
        Task<GoogleAddress> GetGoogleAddress(string placeid, string key);

        [Get("/geocode/json")]
        Task<GeoCodeAddress> GetGeoCodeAddress(string latlng, string key, bool sensor = true);
    }
}
