/*
 * Session payload whose Platform is read-only and always reports the Xamarin.Forms
 * Device.RuntimePlatform value.
 */
using Xamarin.Forms;

namespace PriteTia.Models.DTO
{
    public class SessionRequest
    {
        public string Platform => Device.RuntimePlatform;
        public string PushToken { get; set; }
    }
}
