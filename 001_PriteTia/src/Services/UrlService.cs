/*
 * Opens links from the app: http and https addresses go to a browser, and mailto links go to an
 * email composer on Android or to the browser task elsewhere. HandleUrlOpen returns false once it
 * has taken a link, whether or not opening succeeded, and true for any other scheme, which it does
 * not open. ExecuteExternalLinkClicked builds such a url from an ExternalLink according to its
 * type.
 */
using System;
using System.Collections.Specialized;
using System.Web;
using MonkeyCache.SQLite;
using MvvmCross.Core;
using MvvmCross.Logging;
using MvvmCross.Plugin.WebBrowser;
using PriteTia.Interfaces;
using PriteTia.Models;
using Plugin.Messaging;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PriteTia.Services
{
    public class UrlService : IUrlService
    {
        private readonly IEmailTask _emailTask;
        private readonly IMvxWebBrowserTask _webBrowserTask;
        private readonly IMvxLog _mvxLog;

        const string UrlString = "http";
        const string EmailString = "mailto:";

        public UrlService(IEmailTask emailTask, IMvxWebBrowserTask webBrowserTask, IMvxLog mvxLog)
        {
            _emailTask = emailTask;
            _webBrowserTask = webBrowserTask;
            _mvxLog = mvxLog;
        }

        public bool HandleUrlOpen(string url)
        {
            if (url.ToLower().StartsWith(UrlString))
            {
                try
                {
                    // OpenBrowser is async void, so faults after its first await never reach this
                    // catch; it catches them itself.
                    OpenBrowser(url);
                }
                catch (Exception exception)
                {
                    _mvxLog.ErrorException("Failed to navigate to URL [" + url + "].", exception);
                }
            
                return false;
            }else if (url.ToLower().StartsWith(EmailString))
            {
                try
                {
                    OpenEmail(url);
                }
                catch (Exception exception)
                {
                    _mvxLog.ErrorException("Failed to Send email [" + url + "].", exception);
                }
                    
                return false;
            }

            return true;
        }


        private async void OpenBrowser(string url)
        {
            try
            {
                // The Essentials Browser is used only on Android and only for a well-formed
                // absolute URI; anything else goes to the MvvmCross web browser task.
                if (Device.RuntimePlatform == Device.Android && Uri.IsWellFormedUriString(url, UriKind.Absolute))
                {
                    // Awaited, so errors raised later are caught by this try block too.
                    await Browser.OpenAsync(url);
                }
                else
                {
                    _webBrowserTask.ShowWebPage(url);
                }
            }
            catch (Exception exception)
            {
                _mvxLog.ErrorException("Failed to navigate to URL [" + url + "].", exception);
            }
        }

        private void OpenEmail(string email)
        {
           
            try
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    var url = new Uri(email);
                    var builder = new EmailMessageBuilder();
                    // For a mailto URI the Uri class puts the part before @ in UserInfo and the
                    // domain in Authority, and the two are joined back into the recipient.
                    builder.To(url.UserInfo + "@" + url.Authority);

                    //Explicity set the query to avoid Unexpected token U+002F in JSON exception
                    if (!string.IsNullOrEmpty(url.Query))
                    {
                        //Need System.Web to parse out the query string from the URL
                        NameValueCollection queryStrings = HttpUtility.ParseQueryString(url.Query);
                        // A key absent from the query gives null.
                        builder.Subject(queryStrings["subject"]);
                        builder.Cc(queryStrings["cc"]);
                        builder.Bcc(queryStrings["bcc"]);
                        builder.Body(queryStrings["body"]);
                    }
                    
                    _emailTask.SendEmail(builder.Build());
                }
                else
                {
                    // Off Android the mailto link is handed to the web browser task unchanged.
                    _webBrowserTask.ShowWebPage(email);
                }
            }
            catch (Exception exception)
            {
                _mvxLog.ErrorException("Failed to send email [" + email + "].", exception);
            }
        }

        public void ExecuteExternalLinkClicked(ExternalLink externalLink)
        {
            switch (externalLink.Type)
            {
                case ExternalLinkType.Email:
                    // Adds "mailto:" unless the url already starts with it in any case; Url must
                    // not be null.
                    var linkString = externalLink.Url.ToLower().StartsWith(EmailString) ? externalLink.Url : EmailString + externalLink.Url;
                    HandleUrlOpen(linkString);
                    break;
                case ExternalLinkType.Website:
                    // A website url without an http prefix makes HandleUrlOpen return true and
                    // nothing opens; other link types are ignored.
                    HandleUrlOpen(externalLink.Url);
                    break;
            }
        }

    }
}
