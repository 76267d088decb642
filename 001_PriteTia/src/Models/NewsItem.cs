/*
 * News item data whose HtmlContent is a Xamarin.Forms web view source, which NewsItemModel fills
 * from the Content string.
 */
using Xamarin.Forms;

namespace PriteTia.Models
{
    public class NewsItem
    {
        public string Id { get; set; }
        public string Headline { get; set; }
        public string Date { get; set; }
        public CoverImage CoverImage { get; set; }
        public string Content { get; set; }
        public HtmlWebViewSource HtmlContent { get; set; }
        public string ShareUrl { get; set; }
    }
}
