/*
 * Response body holding a single DeviceKey string.
 */
namespace PriteTia.Models
{
    public class SessionPostResponse
    {
        public string DeviceKey { get; set; }
    }
}
