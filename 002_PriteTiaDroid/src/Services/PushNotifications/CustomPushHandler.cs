using System;
using MvvmCross;
using MvvmCross.Navigation;
using Plugin.PushNotification;
using PriteTia.Interfaces;
using PriteTia.Models;
using Serilog;

namespace PriteTia.Droid.Services.PushNotifications
{
    /// <summary>
    /// Shows notifications as the plugin's default handler does. A tapped notification opens the
    /// URL in its "url" data the way a notification history item does: http links in the browser,
    /// anything else as an in-app route.
    /// </summary>
    public class CustomPushHandler : DefaultPushNotificationHandler
    {
        public const string UrlKey = "url";

        public override void OnOpened(NotificationResponse response)
        {
            base.OnOpened(response);

            if (response.Data.TryGetValue(UrlKey, out var url) && !string.IsNullOrEmpty(url?.ToString()))
                OpenUrl(url.ToString());
        }

        private async void OpenUrl(string url)
        {
            try
            {
                if (url.StartsWith("http", StringComparison.CurrentCultureIgnoreCase))
                {
                    Mvx.IoCProvider.Resolve<IUrlService>().ExecuteExternalLinkClicked(new ExternalLink
                    {
                        Type = ExternalLinkType.Website,
                        Url = url
                    });
                    return;
                }

                await Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate(url);
            }
            catch (Exception e)
            {
                Log.Error(e, "CustomPushHandler.OpenUrl - error navigating to the notification URL");
            }
        }
    }
}
