// Stand-in for Xamarin.Essentials Browser and Share: the device opens them outside the app (StandIns.DeviceState.RecordOpened).
using System.Threading.Tasks;
using StandIns;

namespace Xamarin.Essentials
{
    public static class Browser
    {
        public static Task OpenAsync(string uri)
        {
            DeviceState.RecordOpened("browser: " + uri);
            return Task.CompletedTask;
        }
    }

    public class ShareTextRequest
    {
        public string Text { get; set; }
        public string Subject { get; set; }
        public string Title { get; set; }
        public string Uri { get; set; }
        public System.Drawing.Rectangle PresentationSourceBounds { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request)
        {
            // Ignores Subject, Title and bounds, which the real share sheet uses.
            DeviceState.RecordOpened($"share: {request.Text} {request.Uri}".TrimEnd());
            return Task.CompletedTask;
        }
    }
}
